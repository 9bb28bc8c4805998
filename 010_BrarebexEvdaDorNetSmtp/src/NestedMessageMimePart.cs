/*
 * Wraps a complete nested Mail inside a mime part and converts it between its encoded wire form
 * and the parsed Mail object. When the transfer encoding is base64 or quoted-printable, Parse
 * first decodes the body lines into a storage stream and then parses the Mail from that stream;
 * otherwise the Mail is read straight from the incoming reader. IsMessage decides both which Mail
 * constructor Parse uses and whether SerializeAsync writes this part's headers. When serializing
 * an encoded body, the original RawContent is copied back if the Mail is unchanged; otherwise the
 * Mail is serialized and encoded again. Dispose sets Mail to null, so later serialization throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using InfiniTec.IO;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Infrastructure;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// A mimepart containing a complete Message.
    /// </summary>
    public sealed class NestedMessageMimePart : MimePart, IMimePartWithChildren
    {
        /// <summary>
        /// Starts as ASCII and is replaced either by the header's content encoding (header
        /// constructor) or by the decoder's detected encoding (Parse); quoted-printable re-encoding
        /// uses it when the header only says ASCII.
        /// </summary>
        private Encoding _ContentEncoding = Encoding.ASCII;

        /// <summary>
        /// Used only by CreateInstanceForCloning; DeepClone fills in Mail and the base state
        /// afterwards.
        /// </summary>
        private NestedMessageMimePart()
        {
        }

        /// <inheritdoc/>
        public NestedMessageMimePart(SmtpHeaderCollection headers) : base(headers)
        {
            _ContentEncoding = headers.ContentType.ContentEncoding;
        }

        /// <summary>
        /// Initializes this <see cref="MimePart"/> with a fully built Email.
        /// </summary>
        /// <param name="message">The email contained in this mimepart.</param>
        /// <param name="filename">File name of the attachment, if null "name.eml" will be used.</param>
        public NestedMessageMimePart(Mail message, string filename = null)
        {
            // ReSharper disable once ObjectCreationAsStatement
            Headers.ContentType = new ContentTypeSmtpHeader("message/rfc822", filename);
            // ReSharper disable once ObjectCreationAsStatement
            Headers.ContentDisposition = new ContentDispositionSmtpHeader(filename);
            // The same filename value goes into both the Content-Type name and the
            // Content-Disposition header.
            Mail = message;
        }

        /// <summary>
        /// The email contained in this mimepart.
        /// </summary>
        public Mail Mail { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the header content type is one of the following types.
        /// </summary>
        private bool IsMessage
        {
            get
            {
                // Any message/ media type counts as a message. A text/plain or
                // application/octet-stream part also counts, but only when its disposition file
                // name or content-type name ends in ".eml" (case-insensitive, so "fwd.EML"
                // matches).
                if (Headers.ContentType.IsOfMediaType("message/"))
                {
                    return true;
                }

                if (Headers.ContentType.IsOfMediaType("text/plain") || Headers.ContentType.IsOfMediaType("application/octet-stream"))
                {
                    // The null-conditional chain compared with true treats a missing disposition
                    // or file name as no match instead of throwing.
                    if (Headers.ContentDisposition?.FileName?.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return true;
                    }
                    if (Headers.ContentType?.ContentName?.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <inheritdoc/>
        protected internal override void Parse(ILineReader reader, int nestingLevel)
        {
            // Picks the Mail constructor by content type: message-like parts are read as a full
            // mail, text/rfc822-headers is parsed as a text/plain part and wrapped, and any other
            // type is built with this part's own Headers. Each nested Mail gets nestingLevel + 1.
            void ParseMail(ILineReader lineReader)
            {
                if (IsMessage)
                {
                    Mail = new Mail(lineReader, nestingLevel + 1);
                }
                else if (Headers.ContentType.IsOfMediaType("text/rfc822-headers"))
                {
                    var part = ParseMimePart(lineReader, "text/plain", nestingLevel: nestingLevel + 1);
                    Mail = new Mail(part);
                }
                else
                {
                    Mail = new Mail(lineReader, Headers, nestingLevel + 1);
                }

                IsBodyPresent = true;
            }

            // Encoded bodies cannot be parsed line by line as a mail, so they are first decoded
            // into a separate stream.
            if (Headers.TransferEncoding == TransferEncoding.Base64 || Headers.TransferEncoding == TransferEncoding.QuotedPrintable)
            {
                ClonableStream stream = MailStorage.Current.GetStorageStream();
                try
                {
                    ContentTypeSmtpHeader contentType;
                    // A part detected as .eml through text/plain or octet-stream gets
                    // message/rfc822 as the decoder's content type instead of its declared header
                    // type.
                    if (IsMessage && !Headers.ContentType.IsOfMediaType("message/"))
                    {
                        // ReSharper disable once ObjectCreationAsStatement
                        contentType = new ContentTypeSmtpHeader("message/rfc822");
                    }
                    else
                    {
                        contentType = Headers.ContentType;
                    }

                    using (Decoder decoder = Decoder.GetDecoder(Headers.TransferEncoding, contentType, stream, FallbackSourceEncoding))
                    {
                        while (true)
                        {
                            var input = reader.ReadLine();
                            if (input == null)
                                break;
                            // Set only once at least one body line has been read, so an empty body
                            // leaves IsBodyPresent unchanged here.
                            IsBodyPresent = true;
                            decoder.Decode(input);
                        }

                        // Close must run before DetectedSourceEncoding and Sha256Hash are read;
                        // the quoted-printable decoder, for example, decodes its pending
                        // soft-break buffer only in Close.
                        decoder.Close();

                        _ContentEncoding = decoder.DetectedSourceEncoding;
                        Sha256Hash = decoder.Sha256Hash;
                    }
                }
                catch (FormatException ex)
                {
                    // The storage stream is owned only by this method until parsing succeeds, so
                    // it is disposed on every failure. A FormatException is wrapped as a
                    // DecodingException.
                    stream.Dispose();
                    throw new DecodingException($"The email could not be parsed. Error: {ex.Message}", ex);
                }
                catch (Exception)
                {
                    stream.Dispose();
                    throw;
                }

                // Rewinds the decoded stream so the LineReader starts at its first decoded line.
                stream.Seek(0, SeekOrigin.Begin);

                using (var lineReader = new LineReader(stream))
                {
                    ParseMail(lineReader);
                }
            }
            else
            {
                ParseMail(reader);
            }
        }

        /// <inheritdoc />
        public override bool HasChanges => base.HasChanges || (Mail?.HasChanges ?? false);

        /// <inheritdoc/>
        public override string Filename
        {
            get
            {
                // If Mail or its subject is missing or empty, the name falls back to "No Subject",
                // so the result is "No Subject.eml".
                var result = Mail?.Subject?.WithMaxLength(260);
                if (result.IsNullOrEmpty())
                {
                    result = "No Subject";
                }

                return result + ".eml";
            }
        }

        /// <inheritdoc/>
        public override async Task<bool> SerializeAsync(Stream stream, SerializationOptions serializationOptions = SerializationOptions.None)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Mail is null only after Dispose, so a null Mail is reported as a disposed object.
            if (Mail == null)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // Parts of any other content type write only their content.
            if (IsMessage || Headers.ContentType.IsOfMediaType("text/rfc822-headers"))
            {
                await SerializeHeadersAsync(stream, serializationOptions);
            }
            return await SerializeContentAsync(stream, serializationOptions);
        }

        /// <inheritdoc/>
        public override bool WasDowngradedTo7Bit => Mail?.WasDowngradedTo7Bit ?? false;

        /// <inheritdoc/>
        public override void DowngradeTo7Bit()
        {
            Mail?.DowngradeTo7Bit();
        }

        /// <inheritdoc/>
        public override async Task<bool> SerializeContentAsync(Stream outputStream, SerializationOptions serializationOptions)
        {
            if (Headers.TransferEncoding == TransferEncoding.Base64 || Headers.TransferEncoding == TransferEncoding.QuotedPrintable)
            {
                // An unchanged mail is written back as its original encoded bytes, so no decode
                // and re-encode round trip happens. RawContent is rewound first because it may
                // already have been read.
                if (!Mail.HasChanges)
                {
                    RawContent.Seek(0, SeekOrigin.Begin);
                    await RawContent.CopyToAsync(outputStream);
                    return true;
                }

                // The cache is sized from ContentSize, or 4096 when the size is unknown.
                using (ClonableHybridMemoryStream cacheStream = new ClonableHybridMemoryStream(ContentSize ?? 4096))
                {
                    await Mail.SerializeAsync(cacheStream, serializationOptions);
                    cacheStream.Seek(0, SeekOrigin.Begin);

                    // Base64 encodes the whole serialized mail as one binary stream;
                    // quoted-printable encodes it line by line as text.
                    if (Headers.TransferEncoding == TransferEncoding.Base64)
                    {
                        using (BinaryEncoder encoder = Encoder.GetBinaryEncoder(Headers.TransferEncoding, outputStream))
                        {
                            await encoder.EncodeAsync(cacheStream);
                        }
                    }
                    else
                    {
                        using (var reader = new StreamReader(cacheStream))
                        {
                            // A plain ASCII header is treated as uninformative, so the encoding
                            // detected during Parse is used instead.
                            Encoding encoding = Equals(Headers.ContentType.ContentEncoding, Encoding.ASCII) ? _ContentEncoding : Headers.ContentType.ContentEncoding;

                            // The part's own LineEndingType is kept only when serializing for
                            // signature validation; otherwise CRLF is used.
                            using (TextEncoder encoder = Encoder.GetTextEncoder(encoding, outputStream, serializationOptions.HasFlag(SerializationOptions.SerializeForSignatureValidation) ? LineEndingType : LineEndingType.Windows, Headers.TransferEncoding))
                            {
                                string input;
                                while ((input = await reader.ReadLineAsync()) != null)
                                {
                                    await encoder.EncodeLineAsync(input);
                                }
                            }
                        }
                    }
                    
                    return true;
                }
            }

            // Without a base64 or quoted-printable transfer encoding, the mail is written to the
            // output as is.
            return await Mail.SerializeAsync(outputStream, serializationOptions);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (Mail != null)
            {
                Mail.Dispose();
                // Setting Mail to null makes a second Dispose do nothing and makes SerializeAsync
                // throw ObjectDisposedException.
                Mail = null;
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="MimePart"/> that is a decendant of this <see cref="MimePart"/> instance.
        /// </summary>
        /// <returns>A new instance of <see cref="MimePart"/>.</returns>
        protected override MimePart CreateInstanceForCloning()
        {
            return new NestedMessageMimePart();
        }

        /// <inheritdoc/>
        protected override void DeepClone(MimePart mimePart)
        {
            NestedMessageMimePart nestedMimePart = (NestedMessageMimePart)mimePart;

            // The Mail is deep-cloned so that changes to the clone do not affect the source part.
            nestedMimePart.Mail = (Mail)Mail.DeepClone();

            base.DeepClone(mimePart);
        }

        /// <inheritdoc />
        public IEnumerable<MimePart> GetChildren() => Mail.Content.AsEnumerable();

        /// <summary>
        /// Make an <see cref="NestedMessageMimePart"/> from the given <paramref name="mimePart"/>.
        /// Used to augment Core <see cref="MimePart"/> into <see cref="NestedMessageMimePart"/>.
        /// </summary>
        /// <param name="mimePart"><see cref="BinaryMimePart"/> to augment.</param>
        /// <returns>A <see cref="NestedMessageMimePart"/> which is equivalent to the <paramref name="mimePart"/>.</returns>
        public static NestedMessageMimePart FromBinaryMimePart(BinaryMimePart mimePart)
        {
            if (mimePart == null)
                throw new ArgumentNullException(nameof(mimePart));

            // The headers are deep-cloned, so the new part is separate from the binary part's
            // headers. This constructor also takes _ContentEncoding from the cloned Content-Type.
            return new NestedMessageMimePart(mimePart.Headers.DeepClone())
            {
                Mail = new Mail(mimePart.GetContentStream()),
                IsBodyPresent = true
            };
        }
    }
}
