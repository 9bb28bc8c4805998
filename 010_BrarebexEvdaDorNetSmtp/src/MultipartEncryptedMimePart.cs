/*
 * Builds and reads PGP multipart/encrypted containers that always carry two children: a control
 * part first and the encrypted payload second. Creation removes the content's headers, except
 * Content-Type, Content-Disposition and the transfer encoding, then serializes and encrypts the
 * content. The ciphertext is wrapped as a text part, and the removed headers are moved onto the
 * new container. Decryption reads the second child, decrypts it into memory and parses the
 * plaintext as a fresh mime part. Parse enforces the two-child layout that ControlInformation and
 * EncryptedContent rely on by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using InfiniTec.IO;
using InfiniTec.Net;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime;
using Brarebex.Net;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Represents a multipart/encrypted container as specified in RFC 1847, section 2.1.
    /// </summary>
    public sealed class MultipartEncryptedMimePart : MultipartMimePartBase
    {
        internal MultipartEncryptedMimePart(SmtpHeaderCollection headers)
               : base(headers)
        {
            // Empty
        }

        /// <summary>
        /// The protocol parameter is always quoted, so the header reads
        /// protocol="application/pgp-encrypted".
        /// </summary>
        private MultipartEncryptedMimePart(string protocol) : base(null)
        {
            Headers.ContentType = new ContentTypeSmtpHeader("multipart/encrypted", new HeaderParameter("protocol", protocol, HeaderValueQuoting.Always));
        }

        private MultipartEncryptedMimePart(MimePart controlInformation, MimePart encryptedContent, string protocol)
            : this(protocol)
        {
            // With removeFromSource set, the control part keeps only Content-Type,
            // Content-Disposition and the transfer encoding. The returned collection holds the
            // rest.
            var headers = controlInformation.ExtractHeaders(true);

            try
            {
                Headers.Add("MIME-Version", "1.0");

                // Order matters: index 0 is read as ControlInformation and index 1 as
                // EncryptedContent.
                Children.Add(controlInformation);
                Children.Add(encryptedContent);

                Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
            }
            catch
            {
                // Return removed headers in case of error.
                // This also protects against empty content type headers if the original mimepart was missing a content type header.
                controlInformation.Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
                throw;
            }
        }

        /// <summary>
        /// Used only by CreateInstanceForCloning, which produces an empty instance for cloning.
        /// </summary>
        private MultipartEncryptedMimePart()
            : base(null)
        {
            // Empty
        }

        public static async Task<MultipartEncryptedMimePart> CreatePgpEncryptedMimepartAsync(MimePart content,
            [NotNull] IEncryptionService encryptionService,
            EncryptionAlgorithm algorithm,
            [NotNull] PgpEncryptionSettings settings)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            if (encryptionService == null)
            {
                throw new ArgumentNullException(nameof(encryptionService));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Extract headers.
            var headers = content.ExtractHeaders(true);

            MimePart encrypted;
            // If encryption throws, the extracted headers are re-imported so the caller's part
            // keeps its headers before the exception is rethrown.
            try
            {
                encrypted = await EncryptContentUsingPgpAsync(encryptionService, settings, content, algorithm);
            }
            catch
            {
                // Return removed headers in case of error.
                content.Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
                throw;
            }

            // The RFC 3156 control part: a plain "Version: 1" body typed
            // application/pgp-encrypted.
            var controlInformation = TextMimePart.CreateFromString("Version: 1\r\n",
                Encoding.ASCII,
                TextType.PlainText);
            controlInformation.Headers.ContentType = new ContentTypeSmtpHeader("application/pgp-encrypted");

            var multipart = new MultipartEncryptedMimePart(controlInformation, encrypted, "application/pgp-encrypted");

            // The headers stripped from the original content land on the outer container, not
            // inside the encrypted payload.
            multipart.Headers.Import(headers, ContentTypeAndDispositionImportBehavior.KeepExisting);

            multipart.Preamble = "This is an OpenPGP/MIME encrypted message (RFC 2440 and 3156)\r\n";

            return multipart;
        }

        /// <summary>
        /// Decrypts this instance.
        /// </summary>
        /// <param name="service">The encryption service.</param>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="recipientAddresses">The recipient addresses.</param>
        public async Task<DecryptedContent<MimePart>> DecryptAsync(IEncryptionService service, EmailAddress senderAddress, IEnumerable<EmailAddress> recipientAddresses)
        {
            using (var encryptedContent = await EncryptedContent.GetContentAsStreamAsync())
            {
                // The decryption service writes plaintext here, so the stream must be rewound
                // before it is parsed.
                var output = new ClonableHybridMemoryStream();

                var decryptionResult = service.DecryptMessage(new PgpDecryptionRequest(
                    encryptedContent,
                    output,
                    senderAddress,
                    recipientAddresses));

                output.Seek(0, SeekOrigin.Begin);

                MimePart mimePart;
                using (var reader = new LineReader(output))
                {
                    // Nesting level 0 is used because the decrypted content is parsed as a
                    // top-level part.
                    mimePart = ParseMimePart(reader, 0);
                }

                return new DecryptedContent<MimePart>(
                    mimePart,
                    decryptionResult.EncryptionAlgorithm,
                    decryptionResult.KeyLength,
                    null,
                    decryptionResult.SignatureValidationResult);
            }
        }

        private MimePart ControlInformation
        {
            get
            {
                if (Children.Count > 0)
                {
                    return Children[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the encrypted content.
        /// </summary>
        public MimePart EncryptedContent
        {
            get
            {
                // Returns null with fewer than two children. DecryptAsync then fails, because
                // GetContentAsStreamAsync throws ArgumentNullException for null.
                if (Children.Count > 1)
                {
                    return Children[1];
                }

                return null;
            }
        }

        /// <inheritdoc/>
        protected internal override void Parse(ILineReader reader, int nestingLevel)
        {
            base.Parse(reader, nestingLevel);

            // For example, a parsed container with three body parts throws "Expected: 2 Actual:
            // 3".
            if (Children.Count != 2)
            {
                throw new MimeDecodingException(
                    $"Invalid Mime part count. Expected: 2 Actual: {Children.Count}");
            }
        }

        /// <inheritdoc/>
        protected override MimePart CreateInstanceForCloning()
        {
            return new MultipartEncryptedMimePart();
        }

        private static async Task<MimePart> EncryptContentUsingPgpAsync(IEncryptionService encryptionService, PgpEncryptionSettings settings, MimePart content,
            EncryptionAlgorithm encryptionAlgorithm)
        {
            // This mutates the caller's content: a null Epilogue on a multipart becomes an empty
            // string before the part is serialized for encryption.
            if (content is MultipartMimePartBase multipartMimePartBase
                && multipartMimePartBase.Epilogue == null)
            {
                multipartMimePartBase.Epilogue = string.Empty;
            }

            using (var input = new ClonableHybridMemoryStream())
            {
                await content.SerializeAsync(input, SerializationOptions.None);

                // Rewinding is needed because SerializeAsync leaves the position at the end, and
                // the encryptor would otherwise read nothing.
                input.Seek(0, SeekOrigin.Begin);

                var output = new ClonableHybridMemoryStream();

                encryptionService.EncryptMessage(input, output, (int)input.Length, encryptionAlgorithm, settings);

                output.Seek(0, SeekOrigin.Begin);

                // The ciphertext is exposed as an ASCII text part named encrypted.asc with type
                // application/octet-stream. The output stream stays referenced by that part, so it
                // is not disposed here.
                return TextMimePart.CreateFromStream(output, "application/octet-stream", Encoding.ASCII, "encrypted.asc");
            }
        }

        /// <summary>
        /// Determines whether the content type denotes a multipart/encrypted container as specified in RFC 1847, section 2.1.
        /// </summary>
        public static bool IsMultipartEncryptedMimePart([NotNull] ContentTypeSmtpHeader contentType)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException(nameof(contentType));
            }

            if (!contentType.IsOfMediaType("multipart/encrypted"))
            {
                return false;
            }

            // Both conditions must hold. For example, multipart/encrypted with
            // protocol=application/pkcs7-mime yields false.
            return MediaTypes.IsOfMediaType(contentType.TryGetParameterValue("protocol", out var protocol) ? protocol : null,
                "application/pgp-encrypted");
        }
    }
}
