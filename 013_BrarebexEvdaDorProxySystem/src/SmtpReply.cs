using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using Brarebex.EvdaDor.Common;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Text;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Eine Antwort auf das SMTP Protokoll.
	/// </summary>
	[Serializable]
	[KnownType(typeof(List<string>))]
	[KnownType(typeof(EnhancedStatusCode))]
	public class SmtpReply : ISerializable
	{
		/// <summary>
		/// The shared replies below are single instances reused for every session. Lines and
		/// DescriptionLines hand out the live list behind each one, so changing it changes the
		/// reply for every user.
		/// </summary>
		internal static readonly SmtpReply AlreadySecured = new SmtpReply(501, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Connection is already secure");
		internal static readonly SmtpReply BadSequence = new SmtpReply(503, EnhancedStatusCode.MailDeliveryProtocolStatus.InvalidCommand, "Bad sequence of commands");
		internal static readonly SmtpReply NotAllowed = new SmtpReply(550, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Insufficient authorization ");
		internal static readonly SmtpReply ClientCertificateRequired = new SmtpReply(553, EnhancedStatusCode.SecurityOrPolicyStatus.SecurityConversionRequiredButNotPossible, "A client certificate is required for this connection, but none was supplied.");
		internal static readonly SmtpReply CommandNotImplemented = new SmtpReply(502, EnhancedStatusCode.MailDeliveryProtocolStatus.InvalidCommand, "Command not implemented");
		public static readonly SmtpReply MailTooLarge = new SmtpReply(552, EnhancedStatusCode.MailSystemStatus.MessageTooBigForSystem, "Message size exceeds fixed maximum message size");
		public static readonly SmtpReply DeliveryTimout = new SmtpReply(550, EnhancedStatusCode.NetworkAndRoutingStatus.DeliveryTimeExpired, "The delivery timeout for this recipient has been exceeded.");
		internal static readonly SmtpReply ErrorInProcessing = new SmtpReply(451, "Requested action aborted: error in processing");
		internal static readonly SmtpReply ExceededStorageAllocation = new SmtpReply(552, EnhancedStatusCode.MailboxStatus.MailboxFull, "Requested mail action aborted: exceeded storage allocation");
		internal static readonly SmtpReply HeloDomainMissing = new SmtpReply(500, EnhancedStatusCode.MailDeliveryProtocolStatus.InvalidCommandArguments, "Need sender domain");
		internal static readonly SmtpReply InsufficientSystemStorage = new SmtpReply(452, EnhancedStatusCode.MailboxStatus.MailboxFull, "Requested action not taken: insufficient system storage");
		internal static readonly SmtpReply MailboxnameNotAllowed = new SmtpReply(553, EnhancedStatusCode.AddressStatus.BadDestinationMailboxAddress, "Requested action not taken: mailbox name not allowed");
		internal static readonly SmtpReply MailboxTemporarilyUnavailable = new SmtpReply(450, EnhancedStatusCode.AddressStatus.BadDestinationMailboxAddress, "Requested mail action not taken: mailbox unavailable");
		internal static readonly SmtpReply QueuedMailForDelivery = new SmtpReply(250, "Queued mail for delivery.");
		internal static readonly SmtpReply ReadyToStartTls = new SmtpReply(220, "Ready to start TLS");
		internal static readonly SmtpReply RequireStartTls = new SmtpReply(530, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Must issue a STARTTLS command first");
		internal static readonly SmtpReply EncryptionRequired = new SmtpReply(538, EnhancedStatusCode.SecurityOrPolicyStatus.EncryptionRequiredForAuth, "Encryption required for requested authentication mechanism");
		internal static readonly SmtpReply NetworkError = new SmtpReply(452, EnhancedStatusCode.NetworkAndRoutingStatus.BadConnection, "The connection to the host was unexpectedly terminated.");
		internal static readonly SmtpReply StartMailInput = new SmtpReply(354, "Start mail input; end with <CRLF>.<CRLF>");
		internal static readonly SmtpReply Success = new SmtpReply(250, "Requested mail action okay");
		/// <summary>
		/// The "{0}" placeholder is filled with the host name by GenerateEhloReply. The enhanced
		/// code is left out because the EHLO greeting line carries none.
		/// </summary>
		private static readonly SmtpReply EhloReply = new SmtpReply(250, "{0} welcome") { _SuppressEnhancedStatusCode = true };
		internal static readonly SmtpReply SyntaxError = new SmtpReply(500, "Syntax error, command unrecognized");
		internal static readonly SmtpReply SyntaxErrorInArguments = new SmtpReply(501, "Syntax error in parameters or arguments");
		internal static readonly SmtpReply TlsCertificateExpired = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicAlgorithmNotSupported, "The TLS certificate used to secure the connection is expired.");
		internal static readonly SmtpReply TlsCertificateNotTrusted = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicAlgorithmNotSupported, "The TLS certificate used to secure the connection is not a trusted certificate.");
		internal static readonly SmtpReply TlsCertificateMissing = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicFailure, "The client certificate is missing.");
		internal static readonly SmtpReply TlsCertificateInvalid = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicFailure, "The client certificate is invalid according to the validation procedure.");
		internal static readonly SmtpReply TlsCertificateRevoked = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicAlgorithmNotSupported, "The TLS certificate used to secure the connection has been revoked and cannot be used.");
		internal static readonly SmtpReply TlsEncryptionLevelToWeak = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicAlgorithmNotSupported, "The TLS certificate used to secure the connection uses an encryption strength that is to weak (<128bit)");
		internal static readonly SmtpReply TlsNotAvailable = new SmtpReply(501, EnhancedStatusCode.SecurityOrPolicyStatus.CryptographicAlgorithmNotSupported, "TLS is not available");
		internal static readonly SmtpReply TlsRequiredForSender = new SmtpReply(553, EnhancedStatusCode.SecurityOrPolicyStatus.SecurityConversionRequiredButNotPossible, "A secured connection (either via StartTLS or SMTPS) is required for this sender.");
		internal static readonly SmtpReply TlsRequiredForRecipient = new SmtpReply(553, EnhancedStatusCode.SecurityOrPolicyStatus.SecurityConversionRequiredButNotPossible, "A secured connection (either via StartTLS or SMTPS) is required for this recipient.");
		internal static readonly SmtpReply TlsTransientSetupFailure = new SmtpReply(454, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "TLS not available due to temporary reason");
		internal static readonly SmtpReply TransactionFailed = new SmtpReply(554, EnhancedStatusCode.SecurityOrPolicyStatus.DeliveryNotAuthorizedMessageRefused, "Transaction failed");
		internal static readonly SmtpReply UserNotLocal = new SmtpReply(551, EnhancedStatusCode.AddressStatus.BadDestinationMailboxAddress, "User not local");
		public static readonly SmtpReply SenderAlreadySpecified = new SmtpReply(503, EnhancedStatusCode.MailDeliveryProtocolStatus.SyntaxError, "Sender already specified");
		/// <summary>
		/// A 334 challenge carries only the challenge text, so no enhanced code is written in front
		/// of it.
		/// </summary>
		internal static readonly SmtpReply ContinueAuthentication = new SmtpReply(334, "") { _SuppressEnhancedStatusCode = true };
		public static readonly SmtpReply SessionTimeout = new SmtpReply(451, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Timeout waiting for client input");
		public static readonly SmtpReply PermanentDeliveryFailureDnsError = new SmtpReply(550, EnhancedStatusCode.NetworkAndRoutingStatus.UnableToRoute, "The destination domain could not be resolved.");
		public static readonly SmtpReply PermanentDeliveryFailureNoDnsEndpoints = new SmtpReply(550, EnhancedStatusCode.NetworkAndRoutingStatus.UnableToRoute, "No mail servers for the domain could be resolved.");
		public static readonly SmtpReply TransientPermanentDeliveryFailureDnsError = new SmtpReply(450, EnhancedStatusCode.NetworkAndRoutingStatus.UnableToRoute, "The destination domain could not be resolved.");
		public static readonly SmtpReply TransientDeliveryError = new SmtpReply(450, EnhancedStatusCode.NetworkAndRoutingStatus.UnableToRoute, "Delivery failed.");
		public static readonly SmtpReply TrustedConnectionRequired = new SmtpReply(553, EnhancedStatusCode.SecurityOrPolicyStatus.DeliveryNotAuthorizedMessageRefused, "A secured and/or authenticated connection is required for this recipient which was not available.");
		public static readonly SmtpReply SenderNotPermitted = new SmtpReply(550, EnhancedStatusCode.AddressStatus.BadSendersSystemAddress, "The sender address is not valid for the connector used.");
		public static readonly SmtpReply DuplicateMail = new SmtpReply(550, EnhancedStatusCode.NetworkAndRoutingStatus.RoutingLoopDetected, "Duplicate mail");
		public static readonly SmtpReply MailContentMissing = new SmtpReply(550, EnhancedStatusCode.MailSystemStatus.OtherOrUndefinedMailSystemStatus, "The file containing the mail content has been removed.");
		public static readonly SmtpReply TooManyInvalidRecipients = new SmtpReply(450, EnhancedStatusCode.AddressStatus.OtherAddressStatus, "To many subsequent invalid recipients where specified.");
		public static readonly SmtpReply TooManyRecipients = new SmtpReply(450, EnhancedStatusCode.AddressStatus.OtherAddressStatus, "Too many recipients were specified. Try again later.");
		public static readonly SmtpReply DispatchCancelledByAdministrator = new SmtpReply(552, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Delivery cancelled by local administrator.");
		public static readonly SmtpReply ConnectionFailed = new SmtpReply(450, EnhancedStatusCode.NetworkAndRoutingStatus.BadConnection, "Connection failed");
		public static readonly SmtpReply AuthenticationFailed = new SmtpReply(450, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Authentication failed.");
		public static readonly SmtpReply AuthenticationNotSupported = new SmtpReply(503, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Not supported.");
		public static readonly SmtpReply AuthenticationCredentialsInvalid = new SmtpReply(535, EnhancedStatusCode.SecurityOrPolicyStatus.OtherOrUndefinedSecurityStatus, "Not supported.");
		public static readonly SmtpReply AuthenticationDataInvalid = new SmtpReply(501, EnhancedStatusCode.MailDeliveryProtocolStatus.SyntaxError, "Invalid data.");
		public static readonly SmtpReply AuthenticationCancelled = new SmtpReply(501, EnhancedStatusCode.MailDeliveryProtocolStatus.OtherOrUndefinedProtocolStatus, "Authentication cancelled.");
		public static readonly SmtpReply AuthenticationSucceeded = new SmtpReply(235, EnhancedStatusCode.SecurityOrPolicyStatus.AuthenticationSucceeded, "Authentication Succeeded");
		public static readonly SmtpReply ConnectionSecurityCannotBeEnforcedSmarthost = new SmtpReply(450, EnhancedStatusCode.SecurityOrPolicyStatus.DeliveryNotAuthorizedMessageRefused, "TLS secured connection cannot be enforced over smarthost.");
		public static readonly SmtpReply ConnectionSecurityCannotBeEnforcedDns = new SmtpReply(450, EnhancedStatusCode.SecurityOrPolicyStatus.DeliveryNotAuthorizedMessageRefused, "TLS secured connection cannot be enforced because connection security is disabled on the connector.");

		/// <summary>
		/// Stands for "no reply", so a field can say that explicitly; it is null.
		/// </summary>
		internal static readonly SmtpReply None = null;

		/// <summary>
		/// Matches "ddd", then "-" (more lines follow) or whitespace (last line), then an optional
		/// "x.y.z" code whose first digit is 2, 4 or 5, then the rest as text. For "250-2.1.0
		/// Sender ok" the text group is " Sender ok", with its leading space kept. For "250 OK" it
		/// is "OK".
		/// </summary>
		private static readonly Regex _ReplyParseRegex = new Regex("^(?<code>\\d\\d\\d)(?<separator>[-\\s])(?<enhancedstatuscode>(?<severity>[245])\\.(?<subject>\\d{1,3})\\.(?<detail>\\d{1,3})){0,1}(?<text>.*)",
			RegexOptions.ExplicitCapture
			| RegexOptions.Compiled
			| RegexOptions.IgnorePatternWhitespace
			| RegexOptions.CultureInvariant);

		private int _StatusCode;
		private readonly List<string> _DescriptionLines = new List<string>();
		private bool _SuppressEnhancedStatusCode;

		/// <summary>
		/// Ruft die Schweregrade der Rückmeldung ab.
		/// </summary>
		public StatusCodeSeverity Severity
		{
			get
			{
				// Codes 200 to 399 count as positive, so 3xx intermediate replies such as 354 are
				// positive too.
				if (StatusCode >= 200 && StatusCode < 400)
				{
					return StatusCodeSeverity.Positive;
				}
				if (StatusCode >= 400 && StatusCode < 500)
				{
					return StatusCodeSeverity.TransientNegative;
				}
				if (StatusCode >= 500)
				{
					return StatusCodeSeverity.PermanentNegative;
				}

				// Codes below 200 have no named severity, so -1 is returned outside the enum's
				// defined values.
				return (StatusCodeSeverity)(-1);
			}
		}

		/// <summary>
		/// Ruft die Einzelbestandteile der Beschreibung ab.
		/// </summary>
		public IEnumerable<string> Lines
		{
			get { return _DescriptionLines; }
		}

		protected IList<string> DescriptionLines
		{
			get { return _DescriptionLines; }
		}

		/// <summary>
		/// Ruft die Statuskennung der Rückantwort ab oder legt diese fest.
		/// </summary>
		public int StatusCode
		{
			get { return _StatusCode; }
			// Setting the code always overwrites EnhancedStatusCode with an Undefined one of the
			// matching class. Any explicit enhanced code must therefore be assigned after
			// StatusCode, never before.
			protected set
			{
				_StatusCode = value;
				if (_StatusCode >= 500)
				{
					EnhancedStatusCode = new EnhancedStatusCode(StatusCodeSeverity.PermanentNegative, EnhancedStatusCode.Undefined);
				}
				else if (_StatusCode >= 400 && _StatusCode < 500)
				{
					EnhancedStatusCode = new EnhancedStatusCode(StatusCodeSeverity.TransientNegative, EnhancedStatusCode.Undefined);
				}
				else
				{
					EnhancedStatusCode = new EnhancedStatusCode(StatusCodeSeverity.Positive, EnhancedStatusCode.Undefined);
				}
			}
		}

		/// <summary>
		/// Ruft die Beschreibung ab.
		/// </summary>
		public string Description => MergeDescriptionLines(string.Empty);

        /// <summary>
        /// Gets the enhanced status code of the smtp reply.
        /// </summary>
		public EnhancedStatusCode EnhancedStatusCode { get; protected set; }

        /// <summary>
        ///     Erstellt eine Instanz der SmtpReply-Klasse.
        /// </summary>
        /// <param name="errorCode">
        ///     Der SMTP-Fehlercode des Fehlers, der die Antwort verursacht.
        /// </param>
        /// <param name="description">
        ///     Die Fehlerbeschreibung des Fehlers, der die Antwort verursacht.
        /// </param>
        public SmtpReply(int errorCode, string description)
		{
			// With this constructor only the Undefined enhanced code derived from the status code
			// is used.
			StatusCode = errorCode;

			_DescriptionLines.AddRange(ConvertToLines(description));
		}

		/// <summary>
		/// Creates and instance of the <see cref="SmtpReply"/> class.
		/// </summary>
		/// <param name="statusCode">
		/// The SMTP error code of the error triggering the server reply.
		/// </param>
		/// <param name="lines">
		/// The error description of the error triggering the reply.
		/// </param>
		public SmtpReply(int statusCode, IEnumerable<string> lines)
		{
		    if (lines == null)
		    {
		        throw new ArgumentNullException(nameof(lines));
		    }

		    StatusCode = statusCode;

			_DescriptionLines.AddRange(lines);
		}

		/// <summary>
		/// Creates and instance of the <see cref="SmtpReply"/> class.
		/// </summary>
		/// <param name="statusCode">
		/// The SMTP error code of the error triggering the server reply.
		/// </param>
		/// <param name="enhancedStatusCode">
		/// The SMTP enhanced error code of the error triggering the server reply.
		/// </param>
		/// <param name="lines">
		/// The error description of the error triggering the reply.
		/// </param>
		[JsonConstructor]
		public SmtpReply(int statusCode, EnhancedStatusCode enhancedStatusCode, IEnumerable<string> lines)
		{
		    if (lines == null)
		    {
		        throw new ArgumentNullException(nameof(lines));
		    }

		    StatusCode = statusCode;
			// Must follow the StatusCode assignment above, or the setter would replace this value
			// with Undefined.
			EnhancedStatusCode = enhancedStatusCode;

			_DescriptionLines.AddRange(lines);
		}

		/// <summary>
		/// Creates an SMTP reply.
		/// </summary>
		/// <param name="statusCode">The SMTP status code.</param>
		/// <param name="template">
		/// The default styling for the enhanced status code. If the base status code was not 2xx or 4xx pass enhanced status code that
		/// matches the base status code's leftmost digit.
		/// </param>
		/// <param name="description">The description of the error.</param>
		public SmtpReply(int statusCode, EnhancedStatusCodeTemplate template, string description)
		{
			// An empty description is rejected here, unlike in the (int, string) constructor,
			// which turns it into one empty line.
			if (string.IsNullOrEmpty(description))
			{
				throw new ArgumentNullException(nameof(description));
			}

			// Integer division keeps the class digit: 550 gives 5, 451 gives 4. That digit is cast
			// straight to StatusCodeSeverity, the same cast Parse uses.
			int severityDigit = statusCode / 100;

			StatusCode = statusCode;
			// Must come after the StatusCode assignment, which resets EnhancedStatusCode.
			EnhancedStatusCode = new EnhancedStatusCode((StatusCodeSeverity)severityDigit, template);

			_DescriptionLines.AddRange(ConvertToLines(description));
		}

		protected SmtpReply()
		{
		}

		/// <summary>
		/// Allows the class to be used binary serialized.
		/// </summary>
		/// <param name="info">For internal use only.</param>
		/// <param name="context">For internal use only.</param>
		protected SmtpReply(SerializationInfo info, StreamingContext context)
		{
			// The keys "Lines", "StatusCode" and "EnhancedStatusCode" must match those written in
			// GetObjectData.
			_DescriptionLines = (List<string>)info.GetValue("Lines", typeof(List<string>));
			StatusCode = info.GetInt32("StatusCode");
			// Restored after StatusCode so that the setter's Undefined value is overwritten.
			// _SuppressEnhancedStatusCode is not part of the serialized data, so a restored reply
			// always formats with an enhanced code.
			EnhancedStatusCode = (EnhancedStatusCode)info.GetValue("EnhancedStatusCode", typeof(EnhancedStatusCode?));
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		/// <param name="info">For internal use only.</param>
		/// <param name="context">For internal use only.</param>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Lines", DescriptionLines);
			info.AddValue("StatusCode", StatusCode);
			info.AddValue("EnhancedStatusCode", EnhancedStatusCode);
		}

		/// <summary>
		/// Fertigt einen Text an, der in der Grüßung des Servers verwendet wird.
		/// </summary>
		/// <param name="text">
		/// Der Text in der Grüßung des Servers.
		/// </param>
		/// <returns>
		/// Den Text als formatierte Antwort für die Sitzung.
		/// </returns>
		public static SmtpReply GenerateWelcomeReply(string text)
		{
			// The greeting is sent without an enhanced code.
			return new SmtpReply(220, text) { _SuppressEnhancedStatusCode = true };
		}

		/// <summary>
		/// Fertigt einen Text an, der verwendet wird, um die Sitzung aktiv zu beenden.
		/// </summary>
		/// <param name="text">
		/// Der Grund für die Beendigung der Verbindung.
		/// </param>
		/// <returns>Den Text als formatierte Antwort für die Sitzung.</returns>
		public static SmtpReply GenerateQuitReply(string text)
		{
			return new SmtpReply(221, text);
		}

		public static SmtpReply GetOtherAddressesFailedReply(int statusCode)
		{
			return new SmtpReply(statusCode, EnhancedStatusCode.MailboxStatus.OtherOrUndefinedMailboxStatus, "Another recipient was rejected during the same connection.");
		}

		private static IEnumerable<string> ConvertToLines(string description)
		{
			// A null or empty description still yields one empty line, so the reply has a line
			// that carries the code.
			if (string.IsNullOrEmpty(description))
			{
				yield return string.Empty;
			}
			else
			{
				// Splits only on CRLF; a bare LF stays inside a line. A single trailing empty
				// entry is dropped, so "a\r\nb\r\n" gives ["a", "b"], while "a\r\n\r\n" gives
				// ["a", ""].
				List<string> strings = description.Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
				if (strings[strings.Count - 1].IsNullOrEmpty())
				{
					strings.RemoveAt(strings.Count - 1);
				}

				foreach (string s in strings)
				{
					yield return s;
				}
			}
		}

		/// <summary>
		/// Generates a default reply for the case that the recipient could not be resolved.
		/// </summary>
		/// <param name="errorMessage">The error message that caused the unable to route.</param>
		public static SmtpReply GenerateUnableToRelayReply(string errorMessage)
		{
			return new SmtpReply(550, EnhancedStatusCode.NetworkAndRoutingStatus.UnableToRoute, errorMessage);
		}

		/// <summary>
		///     Parst eine empfangene Antwort in ein SmtpReply-Objekt
		/// </summary>
		/// <param name="lines">
		///     Empfangene Zeilen
		/// </param>
		/// <returns>
		///     SmtpReply
		/// </returns>
		internal static SmtpReply Parse(IEnumerable<string> lines)
		{
			// A non-null sequence that holds no matching line gives a reply with code 0 and no
			// lines.
			if (lines == null)
			{
				throw new ArgumentNullException(nameof(lines));
			}

			int lastCode = 0;
			EnhancedStatusCode? lastEnhancedStatusCode = null;
			List<string> lastLines = new List<string>();

			foreach (string line in lines)
			{
				Match match = _ReplyParseRegex.Match(line);

				// Lines that do not start with a three-digit code are skipped, not treated as an
				// error.
				if (!match.Success)
				{
					continue;
				}

				// Each matching line overwrites the code, so the reply takes the code of the last
				// line read.
				lastCode = int.Parse(match.Groups["code"].Value);

				// The last enhanced code seen is kept even if later lines carry none.
				if (match.Groups["enhancedstatuscode"].Success)
				{
					StatusCodeSeverity severity = (StatusCodeSeverity)int.Parse(match.Groups["severity"].Value);
					SubjectStatusCode subject = (SubjectStatusCode)int.Parse(match.Groups["subject"].Value);
					int detail = int.Parse(match.Groups["detail"].Value);
					lastEnhancedStatusCode = new EnhancedStatusCode(severity, subject, detail);
				}

				lastLines.Add(match.Groups["text"].Value);

				// A "-" separator marks a continuation line; the first line without one ends the
				// reply, and any lines after it are not read.
				if (match.Groups["separator"].Value != @"-")
				{
					break;
				}
			}

			// Without an enhanced code on any line, the (int, lines) constructor derives an
			// Undefined code from the status code.
			if (lastEnhancedStatusCode == null)
			{
				return new SmtpReply(lastCode, lastLines);
			}

			return new SmtpReply(lastCode, lastEnhancedStatusCode.Value, lastLines);
		}

		/// <summary>
		///     Compiliert die im Konstruktor angegebene Fehlerbeschreibung in eine von der aktuellen
		///     Implementation abhängige Antwort für die Gegenstelle
		/// </summary>
		/// <returns>
		///     Eine mehrzeilige Antwort, die über eine SMTP Verbindung versandt werden kann.
		/// </returns>
		private string MergeDescriptionLines(string statusCode)
		{
			// The pooled builder is returned to the pool by ToStringAndFree, so result must not be
			// used after that call.
			PooledStringBuilder pooledStringBuilder = PooledStringBuilder.GetInstance();
			StringBuilder result = pooledStringBuilder.Builder;

			// With code "250", enhanced code E and lines ["a", "b"], this produces "250-E a", a
			// newline, then "250 E b". With an empty code, as Description uses, only "E a" and "E
			// b" are written.
			for (int i = 0; i < _DescriptionLines.Count; i++)
			{
				if (statusCode.IsNotNullOrEmpty())
				{
					result.Append(statusCode);
					// Every line but the last gets "-", which is the marker Parse relies on to
					// keep reading.
					result.Append(i < _DescriptionLines.Count - 1 ? "-" : " ");
				}

				if (!_SuppressEnhancedStatusCode)
				{
					result.Append(EnhancedStatusCode);
					result.AppendFormat(" ");
				}

				result.Append(_DescriptionLines[i]);

				// Lines are joined with Environment.NewLine and no line break is added after the
				// last one.
				if (i < _DescriptionLines.Count - 1)
				{
					result.AppendLine();
				}
			}

			return pooledStringBuilder.ToStringAndFree();
		}

		/// <summary>
		/// Converts this SmtpReply to a String.
		/// </summary>
		/// <returns>The string representation of the reply.</returns>
		public override string ToString()
		{
			// Invariant culture keeps the code as plain ASCII digits on the wire.
			return MergeDescriptionLines(StatusCode.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Generates an SmtpReply to reject a connection based on the given IAction.
		/// </summary>
		/// <param name="reason">The reason the connection was rejected.</param>
		/// <param name="severity">The rules Severity</param>
		/// <returns>A connection refused SmtpReply.</returns>
		/// <exception cref="ArgumentNullException">reason must not be null or empty.</exception>
		/// <exception cref="InvalidEnumArgumentException">severity defines the behaviour. It can either be terminate permantent or terminate temporary.</exception>
		public static SmtpReply GenerateConnectionRefusedReply(string reason, SmtpAction severity)
		{
			if (string.IsNullOrEmpty(reason))
			{
				throw new ArgumentNullException(nameof(reason));
			}

			// Only the two terminate actions are mapped, to 450 and 550; any other value throws.
			switch (severity)
			{
				case SmtpAction.TerminateTemporarily:
					return new SmtpReply(450, reason);

				case SmtpAction.TerminatePermanent:
					return new SmtpReply(550, reason);
			}

			throw new InvalidEnumArgumentException(nameof(severity), (int)severity, typeof(SmtpAction));
		}

		/// <summary>
		/// Generates an EHLO reply.
		/// </summary>
		/// <param name="hostName">Server's hostname to use in the EHLO reply</param>
		/// <param name="capabilities">The server's capabilities</param>
		/// <returns>An EHLO reply to send to client.</returns>
		public static SmtpReply GenerateEhloReply(string hostName, IEnumerable<string> capabilities)
		{
			if (capabilities == null)
			{
				throw new ArgumentNullException(nameof(capabilities));
			}

			if (string.IsNullOrEmpty(hostName))
			{
				throw new ArgumentNullException(nameof(hostName));
			}

			List<string> lines = new List<string>(capabilities);
			// The greeting line comes first and the capabilities follow, so the capabilities
			// become the continuation lines. A host of "mx.example" gives "mx.example welcome".
			lines.Insert(0, string.Format(EhloReply.Description, hostName));
			// Capability lines must not carry an enhanced code, so it is suppressed for the whole
			// reply.
			return new SmtpReply(Success.StatusCode, lines) { _SuppressEnhancedStatusCode = true };
		}
	}
}
