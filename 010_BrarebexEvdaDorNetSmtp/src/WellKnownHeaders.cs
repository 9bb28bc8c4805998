using System;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// The definitions of the headers that are parsed into their own header types.
	/// </summary>
	public static class WellKnownHeaders
	{
		/// <summary>
		/// The Content-Type header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<ContentTypeSmtpHeader> ContentType = ContentTypeSmtpHeader.Create();

		/// <summary>
		/// The Content-Disposition header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<ContentDispositionSmtpHeader> ContentDisposition = ContentDispositionSmtpHeader.Create();

		/// <summary>
		/// The Content-Transfer-Encoding header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<TransferEncodingSmtpHeader> TransferEncoding = TransferEncodingSmtpHeader.Create();

		/// <summary>
		/// The Content-ID header. A part has one id, so a new value replaces the existing one.
		/// </summary>
		public static readonly SmtpHeaderDefinition<SimpleSmtpHeader> ContentId = SimpleSmtpHeader.Define("Content-ID", SmtpHeaderMergeOption.ReplaceExisting);

		/// <summary>
		/// The From header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<RecipientAddressSmtpHeader> Author = RecipientAddressSmtpHeader.Create("From");

		/// <summary>
		/// The Sender header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<RecipientAddressSmtpHeader> Sender = RecipientAddressSmtpHeader.Create("Sender");

		/// <summary>
		/// The To header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<RecipientAddressSmtpHeader> ToRecipients = RecipientAddressSmtpHeader.Create("To");

		/// <summary>
		/// The Cc header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<RecipientAddressSmtpHeader> CCRecipients = RecipientAddressSmtpHeader.Create("Cc");

		/// <summary>
		/// The Reply-To header.
		/// </summary>
		public static readonly SmtpHeaderDefinition<RecipientAddressSmtpHeader> ReplyTo = RecipientAddressSmtpHeader.Create("Reply-To");

		static WellKnownHeaders()
		{
			RegisterDefaultHeaders();
		}

		/// <summary>
		/// Registers the definitions above, so parsed headers of these names get their own types.
		/// Registering again has no effect.
		/// </summary>
		public static void RegisterDefaultHeaders()
		{
			SmtpHeader.TryRegisterHeader(ContentType);
			SmtpHeader.TryRegisterHeader(ContentDisposition);
			SmtpHeader.TryRegisterHeader(TransferEncoding);
			SmtpHeader.TryRegisterHeader(ContentId);
			SmtpHeader.TryRegisterHeader(Author);
			SmtpHeader.TryRegisterHeader(Sender);
			SmtpHeader.TryRegisterHeader(ToRecipients);
			SmtpHeader.TryRegisterHeader(CCRecipients);
			SmtpHeader.TryRegisterHeader(ReplyTo);
		}

		/// <summary>
		/// Determines whether <paramref name="headerName"/> names the well known header
		/// <paramref name="wellKnownHeaderName"/>. Header names are compared ignoring case and surrounding whitespace.
		/// </summary>
		public static bool IsWellknownMessageHeader(string headerName, string wellKnownHeaderName)
		{
			if (headerName == null || wellKnownHeaderName == null)
			{
				return false;
			}

			return string.Equals(headerName.Trim(), wellKnownHeaderName.Trim(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
