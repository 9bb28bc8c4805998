/*
 * Builds and checks multipart/signed MIME parts whose first child is the signed content and whose
 * second child is a detached S/MIME or OpenPGP signature. The two static factories first extract
 * the content's headers and canonicalize the content. They then serialize the content into a
 * memory stream and have an ISignatureService write a detached signature. Finally they wrap that
 * signature as a MIME part and assemble the multipart with protocol and micalg parameters, moving
 * the extracted headers onto the outer part. After parsing, a present signature is checked against
 * the outer Content-Type parameters. ValidateAsync chooses S/MIME or PGP from the protocol
 * parameter; for S/MIME it retries with other serializations of the content when the service
 * reports modified content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

using InfiniTec.IO;

using Brarebex.IO;
using Brarebex.Net;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.IO;
using Brarebex.EvdaDor.Properties;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Security.Cryptography.Keys;

using SharpCompress;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public sealed class MultipartSignedMimePart : MultipartMimePartBase, IMimePartWithChildren
	{
		/// <summary>
		/// CRLF bytes appended to the serialized content for the last S/MIME validation retry.
		/// </summary>
		private static readonly byte[] NewLineBuffer = { 13, 10 };
		private const string SMimeSignatureFilename = "smime.p7s";
		private const string PgpSignatureFilename = "signature.asc";

		/// <summary>
		/// Content and signature become children 0 and 1, which is the order the Content and
		/// Signature properties read. The content's headers are pulled out and imported onto this
		/// part. If that fails, they are put back on the content before rethrowing, so the caller's
		/// part does not lose its headers. The multipart Content-Type is set before the import,
		/// which runs with KeepExisting.
		/// </summary>
		private MultipartSignedMimePart(MimePart content, MimePart signature, string protocol, string messageIntegrityCheckAlgorithm)
			: base(null)
		{
			Headers.ContentType = new ContentTypeSmtpHeader("multipart/signed",
				new HeaderParameter("protocol", protocol, HeaderValueQuoting.Always),
				new HeaderParameter("micalg", messageIntegrityCheckAlgorithm, HeaderValueQuoting.Always));
			Epilogue = "\r\n";

			SmtpHeaderCollection headers = content.ExtractHeaders();
			try
			{
				Headers.Add("MIME-Version", "1.0", DuplicateHeaderOption.DoNotAdd, LineBreakHandling.Soft);
				Children.Add(content);
				Children.Add(signature);
				Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
			}
			catch
			{
				content.Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
				throw;
			}
		}

		/// <summary>
		/// Callers going through IMimePartWithChildren see only the signed content; the signature
		/// child is not yielded.
		/// </summary>
		IEnumerable<MimePart> IMimePartWithChildren.GetChildren()
		{
			if (Content != null)
			{
				yield return Content;
			}
		}

		public CryptograhicTechnologies Technology
		{
			get
			{
				// Only a protocol of application/pgp-signature selects PGP; any other protocol
				// value is treated as S/MIME.
				return MediaTypes.IsOfMediaType(Protocol, "application/pgp-signature") ? CryptograhicTechnologies.PGP : CryptograhicTechnologies.SMIME;
			}
		}

		internal MultipartSignedMimePart(SmtpHeaderCollection headers)
			: base(headers, null)
		{
		}

		private MultipartSignedMimePart()
			: base(null)
		{ }

		public string Protocol
		{
			get
			{
				return Headers.ContentType.TryGetParameterValue("protocol", out string result) ? result : null;
			}
		}
#pragma warning disable IDE1006 // Benennungsstile

		public MessageIntegrityCheckAlgorithm MessageIntegrityCheckAlgorithm
		{
			get
			{
				// When micalg is absent the result is None; when it is present but unrecognized,
				// the lookup below also yields None.
				if (Headers.ContentType.TryGetParameterValue("micalg", out string value))
				{
					return GetMessageIntegrityCheckAlgorithm(value);
				}

				return MessageIntegrityCheckAlgorithm.None;
			}
		}
#pragma warning restore IDE1006 // Benennungsstile

		/// <summary>
		/// Matching ignores case because of ToUpperInvariant. Plain names, "pgp-" prefixed names
		/// and dotted identifiers are accepted, so "pgp-sha256" becomes "PGP-SHA256" and maps to
		/// SHA256, the same result as "sha256". A null, empty or unknown value maps to None.
		/// </summary>
		private static MessageIntegrityCheckAlgorithm GetMessageIntegrityCheckAlgorithm(string value)
		{
			if (value.IsNullOrEmpty())
			{
				return MessageIntegrityCheckAlgorithm.None;
			}

			switch (value.ToUpperInvariant())
			{
				case "MD5":
					return MessageIntegrityCheckAlgorithm.MD5;
				case "SHA1":
					return MessageIntegrityCheckAlgorithm.SHA1;
				case "SHA256":
				case "2.16.840.1.101.3.4.2.1":
					return MessageIntegrityCheckAlgorithm.SHA256;
				case "SHA384":
				case "2.16.840.1.101.3.4.2.2":
					return MessageIntegrityCheckAlgorithm.SHA384;
				case "SHA512":
				case "2.16.840.1.101.3.4.2.3":
					return MessageIntegrityCheckAlgorithm.SHA512;
				case "PGP-SHA256":
					return MessageIntegrityCheckAlgorithm.SHA256;
				case "PGP-SHA384":
					return MessageIntegrityCheckAlgorithm.SHA384;
				case "PGP-SHA512":
					return MessageIntegrityCheckAlgorithm.SHA512;
				case "PGP-MD5":
					return MessageIntegrityCheckAlgorithm.MD5;
				case "PGP-SHA1":
					return MessageIntegrityCheckAlgorithm.SHA1;
				case "PGP-RIPEMD160":
					return MessageIntegrityCheckAlgorithm.RIPEMD160;
			}

			return MessageIntegrityCheckAlgorithm.None;
		}

		public MimePart Content
		{
			get
			{
				// Null when the part has no children, for example before parsing has filled them.
				if (Children.Count <= 0)
				{
					return null;
				}

				return Children[0];
			}
		}

		public MimePart Signature
		{
			get
			{
				// Null unless a second child exists.
				if (Children.Count <= 1)
				{
					return null;
				}

				return Children[1];
			}
		}

		/// <summary>
		/// Order matters here. EnableHighEntropy runs first, so whatever it changes ends up in the
		/// signed bytes. The headers are then extracted before canonicalization and signing, and
		/// imported onto the outer multipart afterwards. The signature is computed over the
		/// canonicalized part, and that same part becomes the first child, so the serialized child
		/// matches what was signed.
		/// </summary>
		public static async Task<MultipartSignedMimePart> CreateSMimeSignedMimePartAsync(
			MimePart content,
			ISignatureService signatureService,
			MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm,
			[JetBrains.Annotations.NotNull] SMimeSignatureKey signatureKey,
			X509IncludeOption certificatesToInclude,
			RSASignaturePadding signaturePadding,
			bool createSmimeCapabilities = true)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}
			if (signatureService == null)
			{
				throw new ArgumentNullException(nameof(signatureService));
			}
			if (signatureKey == null)
			{
				throw new ArgumentNullException(nameof(signatureKey));
			}
			// None is rejected up front because no micalg value exists for it; GetSmimeMicAlg
			// would otherwise throw after the signing work was done.
			if (messageIntegrityCheckAlgorithm == MessageIntegrityCheckAlgorithm.None)
			{
				throw new InvalidEnumArgumentException(nameof(messageIntegrityCheckAlgorithm), (int)messageIntegrityCheckAlgorithm, typeof(MessageIntegrityCheckAlgorithm));
			}

			content.EnableHighEntropy();

			SmtpHeaderCollection headers = content.ExtractHeaders();

			MimePart canonicalizedContent = content.CanonicalizeForSigning();

			MimePart signature = await CreateSMimeSignatureAsync(signatureService, signatureKey, canonicalizedContent, messageIntegrityCheckAlgorithm, certificatesToInclude, signaturePadding, createSmimeCapabilities);

			MultipartSignedMimePart signedMimePart = new MultipartSignedMimePart(canonicalizedContent, signature,
				"application/pkcs7-signature",
				GetSmimeMicAlg(messageIntegrityCheckAlgorithm));
			signedMimePart.Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
			signedMimePart.Headers.Add("MIME-Version", "1.0", DuplicateHeaderOption.DoNotAdd, LineBreakHandling.Soft);
			return signedMimePart;
		}

		/// <summary>
		/// Produces the lowercase micalg token for S/MIME. RIPEMD160 and None throw, so S/MIME
		/// signing cannot use RIPEMD160 even though PGP can.
		/// </summary>
		private static string GetSmimeMicAlg(MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm)
		{
			switch (messageIntegrityCheckAlgorithm)
			{
				case MessageIntegrityCheckAlgorithm.MD5:
					return "md5";
				case MessageIntegrityCheckAlgorithm.SHA1:
					return "sha1";
				case MessageIntegrityCheckAlgorithm.SHA256:
					return "sha256";
				case MessageIntegrityCheckAlgorithm.SHA384:
					return "sha384";
				case MessageIntegrityCheckAlgorithm.SHA512:
					return "sha512";
				default:
					throw new InvalidEnumArgumentException(nameof(messageIntegrityCheckAlgorithm), (int)messageIntegrityCheckAlgorithm, typeof(MessageIntegrityCheckAlgorithm));
			}
		}
		/// <summary>
		/// Produces the "pgp-" prefixed micalg tokens, which GetMessageIntegrityCheckAlgorithm maps
		/// back to the same enum values when the part is parsed.
		/// </summary>
		private static string GetOpenPgpMicAlg(MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm)
		{
			switch (messageIntegrityCheckAlgorithm)
			{
				case MessageIntegrityCheckAlgorithm.MD5:
					return "pgp-md5";
				case MessageIntegrityCheckAlgorithm.RIPEMD160:
					return "pgp-ripemd160";
				case MessageIntegrityCheckAlgorithm.SHA1:
					return "pgp-sha1";
				case MessageIntegrityCheckAlgorithm.SHA256:
					return "pgp-sha256";
				case MessageIntegrityCheckAlgorithm.SHA384:
					return "pgp-sha384";
				case MessageIntegrityCheckAlgorithm.SHA512:
					return "pgp-sha512";
				default:
					throw new InvalidEnumArgumentException(nameof(messageIntegrityCheckAlgorithm), (int)messageIntegrityCheckAlgorithm, typeof(MessageIntegrityCheckAlgorithm));
			}
		}

		/// <summary>
		/// Follows the same extract, canonicalize, sign and assemble sequence as the S/MIME
		/// factory, but without the EnableHighEntropy step.
		/// </summary>
		public static async Task<MultipartSignedMimePart> CreatePgpSignedMimepart(MimePart content, ISignatureService signatureService, MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm, [JetBrains.Annotations.NotNull] IPgpKey key)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}
			if (signatureService == null)
			{
				throw new ArgumentNullException(nameof(signatureService));
			}
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}
			if (messageIntegrityCheckAlgorithm == MessageIntegrityCheckAlgorithm.None)
			{
				throw new ArgumentNullException(nameof(messageIntegrityCheckAlgorithm));
			}

			SmtpHeaderCollection headers = content.ExtractHeaders();

			MimePart canonicalizedContent = content.CanonicalizeForSigning();

			MimePart signature = await CreatePgpSignatureAsync(signatureService, key, canonicalizedContent, messageIntegrityCheckAlgorithm);

			MultipartSignedMimePart signedMimePart = new MultipartSignedMimePart(canonicalizedContent, signature, "application/pgp-signature", GetOpenPgpMicAlg(messageIntegrityCheckAlgorithm));
			signedMimePart.Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
			signedMimePart.Headers.Add("MIME-Version", "1.0", DuplicateHeaderOption.DoNotAdd, LineBreakHandling.Soft);

			return signedMimePart;
		}

		protected internal override void Parse(ILineReader reader, int nestingLevel)
		{
			base.Parse(reader, nestingLevel);

			// If this part is parsed for sanitizing purpose only the signature must be ignored and not validated
			if (Signature != null && Signature.ContentSize != 0)
			{
				// Throws InvalidOperationException on a mismatch, which aborts the parse of the
				// whole part.
				ValidateSignatureHeaders();
			}
		}

		public override Task<MimePart> GetCorrectMimePartOrNullAsync()
		{
			// A non-empty signature means the part stays as it is, signalled by a null result.
			if (Signature != null && Signature.ContentSize != 0)
			{
				return Task.FromResult<MimePart>(null);
			}

			//For a multipart/signed MIME message that was falsely detected as S/MIME signed message we need to return the first MIME subpart and disregard the signature.
			return Task.FromResult<MimePart>(this.ToSimpleMultipartMimePart());
		}

		protected override MimePart CreateInstanceForCloning()
		{
			return new MultipartSignedMimePart();
		}

		private void ValidateSignatureHeaders()
		{
			// The signature child's own Content-Type must match the declared protocol. For
			// example, a protocol of application/pkcs7-signature with a signature part typed
			// application/pgp-signature is rejected.
			if (!Signature.Headers.ContentType.IsEquivalentTo(Protocol))
			{
				throw new InvalidOperationException($"The s/mime protocol defined in the header is '{Signature.Headers.ContentType.MediaType}' " +
													 $"but the actual used s/mime protocol is '{Protocol}'. Both values need to be in sync.");
			}

			if (Headers.ContentType.TryGetParameterValue("micalg", out string value) && !GetMessageIntegrityCheckAlgorithm(value).Equals(MessageIntegrityCheckAlgorithm))
			{
				throw new InvalidOperationException($"The Message integrity check algorithm '{value}' invalid.");
			}
		}

		private static async Task<MimePart> CreatePgpSignatureAsync(ISignatureService signatureService, IPgpKey key, MimePart content, MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm)
		{
			// Ensure that empty epilogues are created because this breaks the calculated signature otherwise.
			if (content is MultipartMimePartBase multipartContent && multipartContent.Epilogue == null)
			{
				multipartContent.Epilogue = string.Empty;
			}

			// The content is serialized into the input stream and rewound, because the signer
			// reads from the current position and serialization leaves it at the end. The input
			// length is passed as an int, so content must stay below int.MaxValue bytes.
			using (ClonableHybridMemoryStream input = new ClonableHybridMemoryStream())
			{
				ClonableHybridMemoryStream signature = new ClonableHybridMemoryStream();
				await content.SerializeAsync(input);
				input.Seek(0, SeekOrigin.Begin);

				signatureService.SignMessage(new CreateOpenPgpSignatureRequest(input, signature, (int)input.Length, messageIntegrityCheckAlgorithm, SignaturePlacement.Detached, key));

				// Rewound so the text part is built from the start of the signature the service
				// just wrote.
				signature.Seek(0, SeekOrigin.Begin);
				TextMimePart mimePart = TextMimePart.CreateFromStream(signature, "application/pgp-signature", Encoding.ASCII);
				// Replaces the Content-Type from CreateFromStream with one that also carries the
				// signature.asc file name.
				mimePart.Headers.ContentType = new ContentTypeSmtpHeader("application/pgp-signature", null, name: PgpSignatureFilename);
				mimePart.Headers.ContentDisposition = new ContentDispositionSmtpHeader(PgpSignatureFilename, false);
				return mimePart;
			}
		}

		/// <summary>
		/// Uses the same serialize, rewind and sign steps as the PGP path. The detached signature
		/// is stored as a Base64 binary part, and its generic octet-stream type is then replaced by
		/// application/pkcs7-signature named smime.p7s.
		/// </summary>
		private static async Task<MimePart> CreateSMimeSignatureAsync(ISignatureService signatureService,
			SMimeSignatureKey signatureKey,
			MimePart content,
			MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm,
			X509IncludeOption certificatesToInclude,
			RSASignaturePadding signaturePadding,
			bool includeSmimeCapabilities = true)
		{
			using (ClonableHybridMemoryStream input = new ClonableHybridMemoryStream())
			{
				ClonableHybridMemoryStream signature = new ClonableHybridMemoryStream();
				await content.SerializeAsync(input);
				input.Seek(0, SeekOrigin.Begin);

				CreateSMimeSignatureRequest signRequest = new CreateSMimeSignatureRequest(input, signature, (int)input.Length, messageIntegrityCheckAlgorithm, SignaturePlacement.Detached, signatureKey, certificatesToInclude, signaturePadding, includeSmimeCapabilities);
				signatureService.SignMessage(signRequest);

				signature.Seek(0, SeekOrigin.Begin);
				BinaryMimePart mimePart = (BinaryMimePart)BinaryMimePart.Create(signature, TransferEncoding.Base64, "application/octet-stream");
				mimePart.Headers.ContentType = new ContentTypeSmtpHeader("application/pkcs7-signature", null, name: SMimeSignatureFilename);
				mimePart.Headers.TransferEncoding = TransferEncoding.Base64;
				mimePart.Headers.ContentDisposition = new ContentDispositionSmtpHeader(SMimeSignatureFilename, false);
				return mimePart;
			}
		}

		public async Task<SignatureValidationResult> ValidateAsync(ISignatureService signatureService, EmailAddress envelopeSender)
		{
			switch (Technology)
			{
				case CryptograhicTechnologies.SMIME:
					// Canonicalized content is tried first. Only when the service reports modified
					// content is the content validated again exactly as it is stored.
					SignatureValidationResult result = await ValidateSmimeSignatureAsync(signatureService, true);
					if (result.HasContentBeenModified)
					{
						result = await ValidateSmimeSignatureAsync(signatureService, false);
					}

					return result;
				case CryptograhicTechnologies.PGP:
					using (ClonableStream signature = await Signature.GetContentAsStreamAsync())
					using (ClonableHybridMemoryStream message = new ClonableHybridMemoryStream())
					{
						// PGP validation always uses the canonicalized content, with no fallback
						// serializations.
						await Content.CanonicalizeForSigning().SerializeAsync(message, SerializationOptions.SerializeForSignatureValidation);
						message.Seek(0, SeekOrigin.Begin);

						// First get the sender mail address by searching for the Author header.
						EmailAddress sender = EmailAddressWithDisplayName.Extract(Headers.GetValueOrDefault(WellKnownHeaders.Author.Name)).Select(e => e.MailAddress).DefaultIfEmpty(envelopeSender).First();

						return signatureService.ValidateSignature(new PgpSignatureValidationRequest(message, signature, sender));
					}
			}

			throw new InvalidOperationException($"The signature technology {Technology} is not supported.");
		}

		/// <summary>
		/// Serializes the content, canonicalized or not, and validates it against the signature.
		/// When the result says the content was modified and the content is a MultipartMimePart, up
		/// to two more attempts are made. The first sends the same bytes through CrLfFixReadStream.
		/// The second appends a CRLF to the end of the message stream and validates once more.
		/// </summary>
		private async Task<SignatureValidationResult> ValidateSmimeSignatureAsync(ISignatureService signatureService, bool canonicalize)
		{
			using (ClonableStream signature = await Signature.GetContentAsStreamAsync())
			using (ClonableHybridMemoryStream message = new ClonableHybridMemoryStream())
			{
				if (canonicalize)
				{
					await Content.CanonicalizeForSigning().SerializeAsync(message, SerializationOptions.SerializeForSignatureValidation);
				}
				else
				{
					await Content.SerializeAsync(message, SerializationOptions.SerializeForSignatureValidation);
				}

				message.Seek(0, SeekOrigin.Begin);
				SignatureValidationResult signatureValidationResult = signatureService.ValidateSignature(new SMimeSignatureValidationRequest(message, signature));

				if (signatureValidationResult.HasContentBeenModified &&
					Content is MultipartMimePart)
				{
					// If the signature was valid only on the modified content

					message.Seek(0, SeekOrigin.Begin);
					// Both streams must be rewound because the previous validation consumed them.
					signature.Seek(0, SeekOrigin.Begin);

					using (CrLfFixReadStream fixedStream = new CrLfFixReadStream(message))
					{
						signatureValidationResult = signatureService.ValidateSignature(new SMimeSignatureValidationRequest(fixedStream, signature));
					}

					if (signatureValidationResult.HasContentBeenModified)
					{
						// If the signature was also still invalid with normalized line breaks

						message.Seek(0, SeekOrigin.End);
						message.Write(NewLineBuffer, 0, NewLineBuffer.Length);
						message.Seek(0, SeekOrigin.Begin);
						signature.Seek(0, SeekOrigin.Begin);

						signatureValidationResult = signatureService.ValidateSignature(new SMimeSignatureValidationRequest(message, signature));
					}
				}

				return signatureValidationResult;
			}
		}

		/// <summary>
		/// True only for multipart/signed with one of the five listed protocols. For example,
		/// protocol="application/x-pkcs7-signature" gives true, while a missing or blank protocol
		/// gives false. A null argument throws.
		/// </summary>
		public static bool IsMultipartSignedMimePart([JetBrains.Annotations.NotNull] ContentTypeSmtpHeader contentType)
		{
			if (contentType == null)
			{
				throw new ArgumentNullException(nameof(contentType));
			}

			if (!contentType.IsOfMediaType("multipart/signed"))
			{
				return false;
			}

			string protocol = contentType.TryGetParameterValue("protocol", out string result) ? result : null;

			// An RFC-valid MIME message must declare a protocol
			if (protocol.IsNotNullOrWhiteSpace())
			{
				// These are well-known protocols
				return MediaTypes.IsOfMediaType(protocol, "application/pkcs7-mime") ||
					   MediaTypes.IsOfMediaType(protocol, "application/pkcs7-signature") ||
					   MediaTypes.IsOfMediaType(protocol, "application/x-pkcs7-mime") ||
					   MediaTypes.IsOfMediaType(protocol, "application/x-pkcs7-signature") ||
					   MediaTypes.IsOfMediaType(protocol, "application/pgp-signature");
			}

			return false;
		}
	}
}
