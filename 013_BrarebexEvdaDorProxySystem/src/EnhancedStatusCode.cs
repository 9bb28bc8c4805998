using System;
using System.Globalization;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// An enhanced mail system status code as defined by RFC 3463, written "class.subject.detail",
	/// for example "5.1.1" for a bad destination mailbox address.
	/// </summary>
	[Serializable]
	public struct EnhancedStatusCode
	{
		/// <summary>
		/// The "x.0.0" code: other or undefined status.
		/// </summary>
		public static readonly EnhancedStatusCodeTemplate Undefined = new EnhancedStatusCodeTemplate(SubjectStatusCode.OtherOrUndefined, 0);

		/// <summary>
		/// Subject and detail are written with one to three digits each (RFC 3463, section 2).
		/// </summary>
		private const int MaximumNumber = 999;

		private readonly StatusCodeSeverity _Severity;
		private readonly SubjectStatusCode _Subject;
		private readonly int _Detail;

		/// <summary>
		/// Gets the class of the status code.
		/// </summary>
		public StatusCodeSeverity Severity
		{
			get { return _Severity; }
		}

		/// <summary>
		/// Gets the subject of the status code.
		/// </summary>
		public SubjectStatusCode Subject
		{
			get { return _Subject; }
		}

		/// <summary>
		/// Gets the detail of the status code.
		/// </summary>
		public int Detail
		{
			get { return _Detail; }
		}

		/// <summary>
		/// Creates an enhanced status code of the given class from a template.
		/// </summary>
		/// <param name="severity">The class of the status code.</param>
		/// <param name="template">The subject and detail of the status code.</param>
		public EnhancedStatusCode(StatusCodeSeverity severity, EnhancedStatusCodeTemplate template)
			: this(severity, template.Subject, template.Detail)
		{
		}

		/// <summary>
		/// Creates an enhanced status code.
		/// </summary>
		/// <param name="severity">The class of the status code: 2, 4 or 5.</param>
		/// <param name="subject">The subject of the status code.</param>
		/// <param name="detail">The detail of the status code, one to three digits.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The class is not 2, 4 or 5, or subject or detail do not have one to three digits.
		/// </exception>
		[JsonConstructor]
		public EnhancedStatusCode(StatusCodeSeverity severity, SubjectStatusCode subject, int detail)
		{
			if (severity != StatusCodeSeverity.Positive
				&& severity != StatusCodeSeverity.TransientNegative
				&& severity != StatusCodeSeverity.PermanentNegative)
			{
				throw new ArgumentOutOfRangeException(nameof(severity), severity, "The class of an enhanced status code must be 2, 4 or 5.");
			}

			ValidateSubjectAndDetail(subject, detail);

			_Severity = severity;
			_Subject = subject;
			_Detail = detail;
		}

		internal static void ValidateSubjectAndDetail(SubjectStatusCode subject, int detail)
		{
			if ((int)subject < 0 || (int)subject > MaximumNumber)
			{
				throw new ArgumentOutOfRangeException(nameof(subject), subject, "The subject of an enhanced status code must have one to three digits.");
			}

			if (detail < 0 || detail > MaximumNumber)
			{
				throw new ArgumentOutOfRangeException(nameof(detail), detail, "The detail of an enhanced status code must have one to three digits.");
			}
		}

		/// <summary>
		/// Returns the code as written in an SMTP reply, for example "5.7.1".
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", (int)_Severity, (int)_Subject, _Detail);
		}

		/// <summary>
		/// X.1.XXX Addressing status (RFC 3463, section 3.2).
		/// </summary>
		public static class AddressStatus
		{
			/// <summary>
			/// X.1.0 Other address status.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate OtherAddressStatus = new EnhancedStatusCodeTemplate(SubjectStatusCode.Address, 0);

			/// <summary>
			/// X.1.1 Bad destination mailbox address.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate BadDestinationMailboxAddress = new EnhancedStatusCodeTemplate(SubjectStatusCode.Address, 1);

			/// <summary>
			/// X.1.8 Bad sender's system address.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate BadSendersSystemAddress = new EnhancedStatusCodeTemplate(SubjectStatusCode.Address, 8);
		}

		/// <summary>
		/// X.2.XXX Mailbox status (RFC 3463, section 3.3).
		/// </summary>
		public static class MailboxStatus
		{
			/// <summary>
			/// X.2.0 Other or undefined mailbox status.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate OtherOrUndefinedMailboxStatus = new EnhancedStatusCodeTemplate(SubjectStatusCode.Mailbox, 0);

			/// <summary>
			/// X.2.2 Mailbox full.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate MailboxFull = new EnhancedStatusCodeTemplate(SubjectStatusCode.Mailbox, 2);
		}

		/// <summary>
		/// X.3.XXX Mail system status (RFC 3463, section 3.4).
		/// </summary>
		public static class MailSystemStatus
		{
			/// <summary>
			/// X.3.0 Other or undefined mail system status.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate OtherOrUndefinedMailSystemStatus = new EnhancedStatusCodeTemplate(SubjectStatusCode.MailSystem, 0);

			/// <summary>
			/// X.3.4 Message too big for system.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate MessageTooBigForSystem = new EnhancedStatusCodeTemplate(SubjectStatusCode.MailSystem, 4);
		}

		/// <summary>
		/// X.4.XXX Network and routing status (RFC 3463, section 3.5).
		/// </summary>
		public static class NetworkAndRoutingStatus
		{
			/// <summary>
			/// X.4.2 Bad connection.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate BadConnection = new EnhancedStatusCodeTemplate(SubjectStatusCode.NetworkAndRouting, 2);

			/// <summary>
			/// X.4.4 Unable to route.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate UnableToRoute = new EnhancedStatusCodeTemplate(SubjectStatusCode.NetworkAndRouting, 4);

			/// <summary>
			/// X.4.6 Routing loop detected.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate RoutingLoopDetected = new EnhancedStatusCodeTemplate(SubjectStatusCode.NetworkAndRouting, 6);

			/// <summary>
			/// X.4.7 Delivery time expired.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate DeliveryTimeExpired = new EnhancedStatusCodeTemplate(SubjectStatusCode.NetworkAndRouting, 7);
		}

		/// <summary>
		/// X.5.XXX Mail delivery protocol status (RFC 3463, section 3.6).
		/// </summary>
		public static class MailDeliveryProtocolStatus
		{
			/// <summary>
			/// X.5.0 Other or undefined protocol status.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate OtherOrUndefinedProtocolStatus = new EnhancedStatusCodeTemplate(SubjectStatusCode.MailDeliveryProtocol, 0);

			/// <summary>
			/// X.5.1 Invalid command.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate InvalidCommand = new EnhancedStatusCodeTemplate(SubjectStatusCode.MailDeliveryProtocol, 1);

			/// <summary>
			/// X.5.2 Syntax error.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate SyntaxError = new EnhancedStatusCodeTemplate(SubjectStatusCode.MailDeliveryProtocol, 2);

			/// <summary>
			/// X.5.4 Invalid command arguments.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate InvalidCommandArguments = new EnhancedStatusCodeTemplate(SubjectStatusCode.MailDeliveryProtocol, 4);
		}

		/// <summary>
		/// X.7.XXX Security or policy status (RFC 3463, section 3.8, and RFC 4954 for authentication).
		/// </summary>
		public static class SecurityOrPolicyStatus
		{
			/// <summary>
			/// X.7.0 Other or undefined security status.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate OtherOrUndefinedSecurityStatus = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 0);

			/// <summary>
			/// 2.7.0 Authentication succeeded (RFC 4954); it shares its number with
			/// <see cref="OtherOrUndefinedSecurityStatus"/>.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate AuthenticationSucceeded = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 0);

			/// <summary>
			/// X.7.1 Delivery not authorized, message refused.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate DeliveryNotAuthorizedMessageRefused = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 1);

			/// <summary>
			/// X.7.3 Security conversion required but not possible.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate SecurityConversionRequiredButNotPossible = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 3);

			/// <summary>
			/// X.7.5 Cryptographic failure.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate CryptographicFailure = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 5);

			/// <summary>
			/// X.7.6 Cryptographic algorithm not supported.
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate CryptographicAlgorithmNotSupported = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 6);

			/// <summary>
			/// 5.7.11 Encryption required for requested authentication mechanism (RFC 4954).
			/// </summary>
			public static readonly EnhancedStatusCodeTemplate EncryptionRequiredForAuth = new EnhancedStatusCodeTemplate(SubjectStatusCode.SecurityOrPolicy, 11);
		}
	}
}
