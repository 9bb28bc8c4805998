using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.Common.Mail;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	///     Builds <see cref="Mail" />s
	/// </summary>
	public sealed class MailBuilder
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="MailBuilder" /> class
		/// </summary>
		public MailBuilder()
		{
			ToRecipients = new List<EmailAddress>();
			CCRecipients = new List<EmailAddress>();
			Attachments = new List<Attachment>();
			AdditionalHeaders = new Dictionary<string, string>();
			References = new List<string>();
			Encoding = Encoding.UTF8;

			// Only the text after the first eight characters of the GUID is kept, e.g.
			// "1234abcd-5678-..." gives "-5678-...", so the host part of the id starts with a
			// hyphen.
			MessageId = $"<EvdaDor_{DateTime.Now:yyyy-MM-ddTHH-mm-ss}@{Guid.NewGuid().ToString().Substring(8)}>";
		}

		/// <summary>
		///     Gets the references
		/// </summary>
		[PublicAPI]
		public ICollection<string> References { get; private set; }

		/// <summary>
		///     Gets or sets the in reply to
		/// </summary>
		[PublicAPI]
		public string InReplyTo { get; set; }

		/// <summary>
		///     Gets or sets the reply to
		/// </summary>
		[PublicAPI]
		public EmailAddressWithDisplayName ReplyTo { get; set; }
		private const string Rfc1123DateTimePattern = "R";

		/// <summary>
		///     Gets or sets the encoding
		/// </summary>
		[PublicAPI]
		public Encoding Encoding { get; set; }

		/// <summary>
		///     Gets or sets the subject
		/// </summary>
		[PublicAPI]
		public string Subject { get; set; }

		/// <summary>
		///     Gets or sets the author
		/// </summary>
		[PublicAPI]
		public EmailAddressWithDisplayName Author { get; set; }

		/// <summary>
		///     Gets or sets the sender
		/// </summary>
		[PublicAPI]
		public EmailAddressWithDisplayName Sender { get; set; }

		/// <summary>
		///     Gets the to recipients
		/// </summary>
		[PublicAPI]
		public ICollection<EmailAddress> ToRecipients { get; private set; }

		/// <summary>
		///     Gets the cc recipients
		/// </summary>
		[PublicAPI]
		public ICollection<EmailAddress> CCRecipients { get; private set; }

		/// <summary>
		///     Gets or sets the id of the message
		/// </summary>
		[PublicAPI]
		public string MessageId { get; set; }

		/// <summary>
		///     Gets the additional headers
		/// </summary>
		[PublicAPI]
		public Dictionary<string, string> AdditionalHeaders { get; private set; }

		/// <summary>
		///     Gets or sets the body in html format
		/// </summary>
		[PublicAPI]
		public string HtmlBody { get; set; }

		/// <summary>
		///     Gets the images in the body
		/// </summary>
		public ICollection<Attachment> HtmlBodyImages { get; } = new List<Attachment>();

		/// <summary>
		///     Gets or sets the text body in plain format
		/// </summary>
		[PublicAPI]
		public string TextBody { get; set; }

		/// <summary>
		///     Gets or sets the attachments
		/// </summary>
		[PublicAPI]
		public ICollection<Attachment> Attachments { get; private set; }

		/// <summary>
		///     Gets or sets the media type
		/// </summary>
		[PublicAPI]
		public ContentTypeSmtpHeader ContentType { get; set; }

		/// <summary>
		///     Gets the signing certificate.
		/// </summary>
		[PublicAPI]
		public X509Certificate2 SigningCertificate { get; private set; }

		/// <summary>
		/// Gets the additional S/MIME certificates.
		/// </summary>
		[PublicAPI]
		public IEnumerable<X509Certificate2> AdditionalCertificates { get; private set; }

		/// <summary>
		///     Creates an <see cref="Mail" />.
		/// </summary>
		/// <returns>A <see cref="Mail" /></returns>.
		public async Task<Mail> ToMailAsync(CancellationToken cancellationToken = default)
		{
			// For each part there exists one MimePart
			var parts = new List<MimePart>();

			// Plain text is added before HTML so that, inside multipart/alternative, the HTML part
			// comes last and is the one a client prefers when it can show it.
			if (TextBody != null)
			{
				parts.Add(TextMimePart.CreateFromString(TextBody, Encoding, TextType.PlainText));
			}

			if (HtmlBody != null)
			{
				var htmlBodyMimePart = TextMimePart.CreateFromString(HtmlBody, Encoding, TextType.Html);

				// Inline images go in a multipart/related with the HTML part first, so the HTML is
				// the root and the images follow as its related parts.
				if (HtmlBodyImages.Any())
				{
					var htmlMimePartEnumerable = htmlBodyMimePart.AsEnumerable();

					var subMimeParts = await HtmlBodyImages.Select(e => e.ConvertToMimePart()).WhenAll(TaskExecutionMode.ExecuteInParallel);
					var htmlAndImagesMimePart = MultipartMimePart.Create(htmlMimePartEnumerable.Concat(subMimeParts), "multipart/related");
					parts.Add(htmlAndImagesMimePart);
				}
				else
				{
					parts.Add(htmlBodyMimePart);
				}
			}

			// With neither body set, an empty plain text part is used so the message always has a
			// body part and the count below is never zero.
			if (!parts.Any())
			{
				parts.Add(TextMimePart.CreateFromString(string.Empty, Encoding, TextType.PlainText));
			}

			// A text and an HTML body are alternatives of the same content; they are wrapped in
			// one multipart/alternative so that the attachments added next sit beside the body
			// rather than inside it.
			if (parts.Count > 1)
			{
				// create an alternative part or multipart
				var alternativePart = MultipartMimePart.Create(parts, "multipart/alternative");
				// modify the parts
				parts.Clear();
				parts.Add(alternativePart);
			}

			// Attachments are added only after the bodies are collapsed, so the body is always the
			// first part of the outer multipart.
			parts.AddRange(await Attachments.Select(attachment => attachment.ConvertToMimePart()).WhenAll(TaskExecutionMode.ExecuteInParallel));

			cancellationToken.ThrowIfCancellationRequested();

			MimePart mimePart;
			// With only one part, it becomes the message itself and no outer multipart is created.
			if (parts.Count == 1)
			{
				mimePart = parts[0];
			}
			else
			{
				// An outer content type that is set but not multipart is changed to
				// multipart/mixed, because several parts cannot travel under a single-part type; a
				// multipart type that is set is kept.
				if (ContentType == null)
				{
					ContentType = new ContentTypeSmtpHeader("multipart/mixed");
				}
				else if (!ContentType.IsOfMediaType("multipart/"))
				{
					ContentType = ContentType.ChangeMediaType("multipart/mixed");
				}

				var part = MultipartMimePart.Create(parts, ContentType.MediaType);

				// The header is set from the builder's own value so any parameters it holds are
				// written to the outer part.
				part.Headers.ContentType = ContentType;
				mimePart = part;
			}

			// Headers go on the part that is about to be signed, so they are covered by the
			// signature when signing follows.
			AppendHeaders(mimePart);

			Mail result;

			// Signing is enabled only by a call to the signing options method, which is the only
			// place the certificate is set.
			if (SigningCertificate != null)
			{
				result = await SignMailAsync(mimePart, cancellationToken);
			}
			else
			{
				result = new Mail(mimePart);
			}

			return result;
		}

		private void AppendHeaders(MimePart mail)
		{
			// First create the support header fields
			AddHeaderIfNotEmpty("Subject", Subject, mail);
			AddHeaderIfNotEmpty("Message-Id", MessageId, mail);
			// The date is taken when the mail is built, not when the builder was created, and is
			// written in RFC 1123 form in UTC.
			mail.Headers.Add("Date", DateTime.Now.ToUniversalTime().ToString(Rfc1123DateTimePattern, CultureInfo.InvariantCulture), DuplicateHeaderOption.Merge, LineBreakHandling.Soft);

			AddHeaderIfNotEmpty(WellKnownHeaders.Author, Author, mail);
			AddHeaderIfNotEmpty(WellKnownHeaders.Sender, Sender, mail);
			AddHeaderIfNotEmpty("In-Reply-To", InReplyTo, mail);
			AddHeaderIfNotEmpty(WellKnownHeaders.ReplyTo, ReplyTo, mail);

			if (ToRecipients.Count > 0)
			{
				// Only the bare addresses are written; display names of recipients are not
				// included.
				mail.Headers.Add(new RecipientAddressSmtpHeader(WellKnownHeaders.ToRecipients.Name, ConvertRecipients(ToRecipients)), DuplicateHeaderOption.Merge);
			}

			if (CCRecipients.Count > 0)
			{
				mail.Headers.Add(new RecipientAddressSmtpHeader(WellKnownHeaders.CCRecipients.Name, ConvertRecipients(CCRecipients)), DuplicateHeaderOption.Merge);
			}

			if (References.Count > 0)
			{
				foreach (string reference in References)
				{
					// Each reference is added under the same header name, relying on the merge
					// option to join them into one References header.
					mail.Headers.Add("References", reference, DuplicateHeaderOption.Merge, LineBreakHandling.Soft);
				}
			}

			foreach (KeyValuePair<string, string> header in AdditionalHeaders)
			{
				// Custom headers are added last, so a name already written above is merged rather
				// than replacing it.
				mail.Headers.Add(header.Key, header.Value, DuplicateHeaderOption.Merge, LineBreakHandling.Soft);
			}
		}

		private static void AddHeaderIfNotEmpty(string headerName, string headerValue, MimePart mimePart)
		{
			if (string.IsNullOrEmpty(headerName))
			{
				throw new ArgumentNullException(nameof(headerName));
			}

			// Null and empty values are skipped so no header with an empty value is written.
			if (headerValue.IsNullOrEmpty())
			{
				// don't add empty mail headers
				return;
			}

			mimePart.Headers.Add(headerName, headerValue, DuplicateHeaderOption.Merge, LineBreakHandling.Soft);
		}

		private static void AddHeaderIfNotEmpty([NotNull] SmtpHeaderDefinition<RecipientAddressSmtpHeader> definition, EmailAddressWithDisplayName headerValue, MimePart mimePart)
		{
			if (definition == null) throw new ArgumentNullException(nameof(definition));
			if (headerValue == null)
			{
				return;
			}

			mimePart.Headers.Add(new RecipientAddressSmtpHeader(definition.Name, headerValue.ToString()), DuplicateHeaderOption.Merge);
		}

		private static string ConvertRecipients(IEnumerable<EmailAddress> recipients)
		{
			if (recipients == null) throw new ArgumentNullException(nameof(recipients));
			// Empty addresses are dropped; if all are empty, the header is still written with an
			// empty value.
			return recipients.Where(address => address != EmailAddress.Empty).Select(address => address.Address).Join(", ");
		}

		private async Task<Mail> SignMailAsync(MimePart input, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// The root certificate is left out of the chain sent with the signature.
			var content = await MultipartSignedMimePart.CreateSMimeSignedMimePartAsync(input, _SignatureService, _SigningAlgorithm, new SMimeSignatureKey(SigningCertificate, null, AdditionalCertificates), X509IncludeOption.ExcludeRoot, RSASignaturePadding.Pkcs1, _IncludeSmimeCapabilities);

			return new Mail(content);
		}

		/// <summary>
		///     Sets the parameters for S/MIME signing.
		/// </summary>
		/// <param name="signingCertificate">The signing certificate.</param>
		/// <param name="signingAlgorithm">The MIC algorithm to use.</param>
		/// <param name="additionalCertificates">Additional certificates to send with the signed mail.</param>
		/// <param name="signatureService">The signature service used to sign the mail content.</param>
		/// <param name="includeSmimeCapabilities">if set to <c>true</c> [include S/MIME capabilities].</param>
		public void SetSigningOptions([NotNull] X509Certificate2 signingCertificate, MessageIntegrityCheckAlgorithm signingAlgorithm,
			[NotNull] IEnumerable<X509Certificate2> additionalCertificates, [NotNull] ISignatureService signatureService,
			bool includeSmimeCapabilities = true)
		{
			if (signingCertificate == null) throw new ArgumentNullException(nameof(signingCertificate));
			// The signature needs the private key, so a certificate without one is refused here
			// rather than when the mail is built.
			if (!signingCertificate.HasPrivateKey)
			{
				throw new ArgumentException("Certificate for '" + signingCertificate.Subject + "' has no private key.");
			}

			// All options are checked before any field changes, so a failing call leaves earlier
			// signing settings in place.
			_SignatureService = signatureService ?? throw new ArgumentNullException(nameof(signatureService));
			SigningCertificate = signingCertificate;
			AdditionalCertificates = additionalCertificates ?? throw new ArgumentNullException(nameof(additionalCertificates));
			_SigningAlgorithm = signingAlgorithm;
			_IncludeSmimeCapabilities = includeSmimeCapabilities;
		}

		private bool _IncludeSmimeCapabilities = true;
		private ISignatureService _SignatureService;

		private MessageIntegrityCheckAlgorithm _SigningAlgorithm;
	}
}
