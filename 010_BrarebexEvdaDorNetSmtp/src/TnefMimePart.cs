namespace Brarebex.EvdaDor.Net.Smtp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;

    using Brarebex.EvdaDor.Infrastructure.IO;
    using Brarebex.EvdaDor.Mime;
    using Brarebex.EvdaDor.Mime.Detection;

    using MimeKit;
    using MimeKit.Tnef;

    /// <summary>
    /// Provides a <see cref="MimePart"/> implementation that decodes TNEF messages.
    /// </summary>
    public class TnefMimePart : BinaryMimePart, IMimePartWithChildren
    {
        /// <summary> Message classes that indicate the mime part contains is a
        /// meeting related information and not plain attachments.
        /// </summary>
        private static readonly HashSet<string> CalendarMessageClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                                                        {
                                                                            "IPM.Microsoft Schedule.MtgRespP",
                                                                            "IPM.Microsoft Schedule.MtgRespN",
                                                                            "IPM.Microsoft Schedule.MtgRespA",
                                                                            "IPM.Microsoft Schedule.MtgReq",
                                                                            "IPM.Microsoft Schedule.MtgCncl",
                                                                        };

        private MultipartMimePart _MultipartMimePart;

        private string _MessageClass;

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the attachment has changes.
        /// </summary>
        public override bool HasChanges => base.HasChanges || _MultipartMimePart?.HasChanges == true;

        /// <summary>
        /// Gets a value indicating whether the TNEF mime part has been converted to a collection of regular MIME parts.
        /// </summary>
        public bool IsConvertedToRegularMimeParts => HasChanges && _MultipartMimePart != null;

        /// <summary>
        /// Gets the size of the content contained in this instance.
        /// This can be either the size of the file if the content is
        /// saved in a file in the filesystem or the size of the byte array
        /// if the content is loaded completely in memory.
        /// </summary>
        /// <returns>The size of the content in bytes or <c>null</c> if the length could not be computed.</returns>
        public override int? ContentSize => IsConvertedToRegularMimeParts ? _MultipartMimePart.ContentSize : base.ContentSize;

        /// <summary>
        /// Gets a value indicating whether this TNEF inbox item defines
        /// a calendar item.
        /// </summary>
        public bool IsCalendarRequest => _MessageClass.IsNotNullOrEmpty() && CalendarMessageClasses.Contains(_MessageClass);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TnefMimePart"/> class.
        /// </summary>
        private TnefMimePart()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="TnefMimePart"/> class. The
        /// headers will be passed to the <see cref="BinaryMimePart"/> constructor.
        /// </summary>
        /// <param name="headers">Mime headers for this attachment.</param>
        public TnefMimePart(SmtpHeaderCollection headers) : base(headers)
        {
        }

        #endregion

        #region IMimePartWithChildren Members

        /// <summary>
        /// Adds a mime part to the decoded content. An empty multipart container is created if none exists yet.
        /// </summary>
        /// <param name="item">The mime part to add.</param>
        public void Add(MimePart item)
        {
            // The container is created lazily so that a part that failed to decode can still
            // receive children; it starts empty and as multipart/mixed, like the one built during
            // extraction.
            if (_MultipartMimePart == null)
            {
                _MultipartMimePart = MultipartMimePart.Create(Enumerable.Empty<MimePart>(), "multipart/mixed");
            }

            _MultipartMimePart.Add(item);
        }

        /// <summary>
        /// Removes a mime part from the decoded content.
        /// </summary>
        /// <param name="item">The mime part to remove.</param>
        public void Remove(MimePart item)
        {
            // With no decoded container there is nothing to remove, so this silently does nothing.
            _MultipartMimePart?.Remove(item);
        }

        /// <summary>
        /// Replaces a mime part of the decoded content.
        /// </summary>
        /// <param name="oldPart">The mime part to replace.</param>
        /// <param name="newPart">The mime part to insert instead.</param>
        public void Replace(MimePart oldPart, MimePart newPart)
        {
            _MultipartMimePart?.Replace(oldPart, newPart);
        }

        /// <summary>
        /// Gets the mime parts decoded from the TNEF container.
        /// </summary>
        /// <returns>The decoded mime parts or an empty sequence.</returns>
        public IEnumerable<MimePart> GetChildren()
        {
            // Callers get an empty sequence rather than null when the content could not be
            // decoded.
            if (_MultipartMimePart == null)
            {
                return Enumerable.Empty<MimePart>();
            }

            return ((IMimePartWithChildren)_MultipartMimePart).GetChildren();
        }

        #endregion

        #region MimePart Members

        /// <summary>
        /// Serializes the content.
        /// </summary>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="serializationOptions">Serialization flags.</param>
        /// <returns>True if the original content was used, otherwise false.</returns>
        public override System.Threading.Tasks.Task<bool> SerializeContentAsync(System.IO.Stream outputStream, SerializationOptions serializationOptions)
        {
            // Until at least one decoded part has changed, the original TNEF bytes are written
            // unchanged; the converted form is only emitted once something was altered.
            if (!IsConvertedToRegularMimeParts)
            {
                return base.SerializeContentAsync(outputStream, serializationOptions);
            }

            return SerializeMultipart(_MultipartMimePart, x => x.SerializeContentAsync(outputStream, serializationOptions));
        }

        /// <summary>
        /// Gets a value indicating whether the mime part is an attachment.
        /// </summary>
        /// <returns>A value indicating whether the mime part is an attachment.</returns>
        public override bool IsAttachment => false; // attachments are converted to regular mime parts

        /// <summary>
        /// Serializes the mime part to a byte array.
        /// </summary>
        /// <param name="stream">Stream to write to.</param>
        /// <param name="serializationOptions">Serialization flags.</param>
        /// <returns>Byte representation of the mime part.</returns>
        public override System.Threading.Tasks.Task<bool> SerializeAsync(System.IO.Stream stream, SerializationOptions serializationOptions = SerializationOptions.None)
        {
            if (!IsConvertedToRegularMimeParts)
            {
                return base.SerializeAsync(stream, serializationOptions);
            }

            return SerializeMultipart(_MultipartMimePart, x => x.SerializeAsync(stream, serializationOptions));
        }

        /// <summary>
        /// Serializes the decoded multipart container, or its only child, using the headers of this mime part.
        /// </summary>
        private System.Threading.Tasks.Task<bool> SerializeMultipart(MultipartMimePartBase multiPart, Func<MimePart, System.Threading.Tasks.Task<bool>> serialize)
        {
            // A container with exactly one part is written as that part alone, so a lone extracted
            // attachment replaces the TNEF part instead of being wrapped in a single-child
            // multipart.
            MimePart mimePartToSerialize = multiPart.Count == 1 ? multiPart.Children.Single() : multiPart;

            // The outer headers of this part are imported onto what gets written, while the
            // child's own content type and disposition are kept, because they describe the decoded
            // content rather than the TNEF blob.
            mimePartToSerialize.Headers.Import(Headers, ContentTypeAndDispositionImportBehavior.KeepExisting);

            // if we have an multipart mimepart we should not retain the attachment id, because the child parts will have different ids
            if (mimePartToSerialize is IMimePartWithChildren)
            {
                // Several children each carry their own id from CreateGuidFromContent, so an id
                // inherited from the outer part would not identify any one of them.
                mimePartToSerialize.Headers.AttachmentId = null;
            }

            return serialize(mimePartToSerialize);
        }

        #endregion

        /// <summary>
        /// Creates an empty <see cref="MimePart"/> of the correct type.
        /// </summary>
        /// <returns>The new instance.</returns>
        protected override MimePart CreateInstanceForCloning()
        {
            return new TnefMimePart();
        }

        #region Protected methods

        /// <summary>
        /// Makes sure the TnefMime part gets disposed.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The decoded container is released here; the base class releases its own resources.
            _MultipartMimePart?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Parses a mime part from a <paramref name="reader"/>.
        /// </summary>
        /// <param name="reader">Reader to parse the mime part from.</param>
        /// <param name="nestingLevel">Depth of nesting.</param>
        protected internal override void Parse(ILineReader reader, int nestingLevel)
        {
            // The base parse must run first, because the TNEF decoding below reads the content it
            // has just loaded.
            base.Parse(reader, nestingLevel);

            // After the file content was loaded from the corresponding stream we can operate on it.
            if (!TryParseContentAsTnefPart(out var tnefPart, out var messageClass) ||
                !TryExtractAttachments(tnefPart, out _MultipartMimePart))
            {
                // Any failure, whether in recognising the TNEF data or in extracting parts, leaves
                // no container, so the part serializes as its original bytes.
                _MultipartMimePart = null;
            }

            // The message class is stored even when extraction failed, so IsCalendarRequest still
            // works for content that was readable but could not be unpacked.
            _MessageClass = messageClass;
        }

        private static bool TryGetInternetCodepage(TnefPart tnefPart, out System.Text.Encoding internetCodepage)
        {
            // A code page of 0 is what the reader gets when the charset is missing or is not known
            // to the runtime.
            var codePage = 0;
            if (tnefPart.ContentType.Charset.IsNotNullOrEmpty())
            {
                try
                {
                    codePage = System.Text.Encoding.GetEncoding(tnefPart.ContentType.Charset).CodePage;
                }
                catch (ArgumentException)
                {
                    // An unknown charset name makes GetEncoding throw ArgumentException; it falls
                    // back to the same default instead of aborting the scan.
                    codePage = 0;
                }
            }

            using (var tnefReader = new TnefReader(tnefPart.Content.Open(), codePage, TnefComplianceMode.Loose))
            {
                while (tnefReader.ReadNextAttribute())
                {
                    while (tnefReader.TnefPropertyReader.ReadNextProperty())
                    {
                        // Only the first InternetCPID property found is used; the scan stops as
                        // soon as it is read.
                        if (tnefReader.TnefPropertyReader.PropertyTag.Id == TnefPropertyId.InternetCPID)
                        {
                            // GetEncoding can throw for a code page the runtime does not support;
                            // the caller's catch then discards the whole extraction.
                            internetCodepage = System.Text.Encoding.GetEncoding(tnefReader.TnefPropertyReader.ReadValueAsInt32());
                            return true;
                        }
                    }
                }
            }

            // Without an InternetCPID property the text parts keep the charset that MimeKit
            // assigned.
            internetCodepage = default;
            return false;
        }

        private static bool TryExtractAttachments(TnefPart tnefPart, out MultipartMimePart multipartMimePart)
        {
            try
            {
                var hasInternetCodepage = TryGetInternetCodepage(tnefPart, out var internetCodepage);

                // Select is lazy: the lambda runs when MultipartMimePart.Create enumerates it,
                // which happens inside this try, so its exceptions are caught here as well.
                IEnumerable<MimePart> parts = tnefPart.ExtractAttachments().Select(
                    (x, i) =>
                        {
                            using (var memoryStream = new System.IO.MemoryStream())
                            {
                                // Names are re-encoded with RFC 2047 before writing, so the
                                // re-parse below reads them in that form.
                                SetFilenameEncoding(x, ParameterEncodingMethod.Rfc2047);
                                if (x is TextPart textPart)
                                {
                                    // Only inline HTML or plain-text body parts get the
                                    // InternetCPID charset; text attachments keep their own.
                                    if (hasInternetCodepage && !textPart.IsAttachment && (textPart.IsHtml || textPart.IsPlain))
                                    {
                                        x.ContentType.Charset = internetCodepage.HeaderName;
                                    }

                                    // Any other transfer encoding is forced to quoted-printable,
                                    // so the text is written in a form that is safe for 7-bit
                                    // transport.
                                    if (textPart.ContentTransferEncoding != ContentEncoding.QuotedPrintable
                                        && textPart.ContentTransferEncoding != ContentEncoding.Base64)
                                    {
                                        textPart.ContentTransferEncoding = ContentEncoding.QuotedPrintable;
                                    }
                                }

                                // Each part is written out and parsed again to turn the MimeKit
                                // entity into this library's MimePart type.
                                x.WriteTo(memoryStream);
                                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

                                var content = memoryStream.ToArray();
                                var mimePart = MimePart.ParseMimePart(content);

                                // The id depends on both content and position, so two identical
                                // attachments at index 0 and 1 still get different ids.
                                mimePart.Headers.AttachmentId = CreateGuidFromContent(content, i);

                                // An inline RTF body is given the name body.rtf so that it shows
                                // up as a named file.
                                if (x is TextPart text && text.IsRichText && !x.IsAttachment)
                                {
                                    mimePart.Headers.ContentDisposition = mimePart.Headers.ContentDisposition.ChangeFileName("body.rtf", true);
                                    mimePart.Headers.ContentType = mimePart.Headers.ContentType.ChangeContentName("body.rtf");
                                }

                                if (mimePart.Headers.ContentDisposition.IsInline == true
                                    && mimePart.Filename.IsNotNullOrEmpty())
                                {
                                    // Named inline parts are turned into attachments with their filename
                                    mimePart.Headers.ContentDisposition = new ContentDispositionSmtpHeader(mimePart.Filename, false);
                                }
                                else if (mimePart.Headers.ContentDisposition.IsInline == false
                                         && mimePart.Filename.IsNullOrEmpty())
                                {
                                    // Attachments need to have a filename. For the unnamed attachments we use the attachment disposition
                                    mimePart.Headers.ContentDisposition = new ContentDispositionSmtpHeader("Unnamed attachment", false);
                                }

                                // Clearing the change flags makes freshly extracted parts count as
                                // unchanged, so HasChanges only turns true after later edits.
                                mimePart.Headers.ResetChanged();

                                return mimePart;
                            }
                        });

                multipartMimePart = MultipartMimePart.Create(parts, "multipart/mixed");
            }
            catch (Exception)
            {
                // Any exception during extraction results in no container and a false return,
                // never in an exception to the caller.
                multipartMimePart = null;
            }

            return multipartMimePart != null;
        }

        private static void SetFilenameEncoding(MimeEntity mimeEntity, ParameterEncodingMethod encodingMethod)
        {
            if (mimeEntity.ContentDisposition?.Parameters != null &&
                mimeEntity.ContentDisposition.Parameters.TryGetValue("filename", out Parameter filenameParameter))
            {
                filenameParameter.EncodingMethod = encodingMethod;
            }

            if (mimeEntity.ContentType?.Parameters != null &&
                mimeEntity.ContentType.Parameters.TryGetValue("name", out Parameter nameParameter))
            {
                nameParameter.EncodingMethod = encodingMethod;
            }
        }

        private static Guid CreateGuidFromContent(byte[] input, int index)
        {
            using (var hashAlgorithm = SHA1.Create())
            {
                // The 4-byte little-endian index is hashed ahead of the content bytes; for index 1
                // the input starts with 01 00 00 00.
                var inputForHashing = BitConverter.GetBytes(index).Concat(input).ToArray();
                var hash = hashAlgorithm.ComputeHash(inputForHashing);

                // SHA-1 gives 20 bytes; only the first 16 are kept, which is the size a Guid
                // needs.
                Array.Resize(ref hash, 16);

                return new Guid(hash);
            }
        }

        private static string ReadMessageClass(TnefPart tnefPart)
        {
            // The variable name marks that this stream must stay open while the reader works,
            // because it is seeked directly below.
            using (var streamWhichMustNotBeDisposed = SeekableStream.Create(tnefPart.Content.Open()))
            {
                using (var tnefReader = new TnefReader(streamWhichMustNotBeDisposed))
                {
                    while (tnefReader.ReadNextAttribute())
                    {
                        if (tnefReader.AttributeTag == TnefAttributeTag.MessageClass)
                        {
                            var rawValue = new byte[tnefReader.AttributeRawValueLength];

                            // The raw value is read straight from the stream, and the position is
                            // then restored so that the reader can carry on where it was.
                            var currentPosition = streamWhichMustNotBeDisposed.Position;
                            streamWhichMustNotBeDisposed.Seek(tnefReader.AttributeRawValueStreamOffset, System.IO.SeekOrigin.Begin);
                            // A single Read may return fewer bytes than asked for; the length it
                            // returns is not checked.
                            streamWhichMustNotBeDisposed.Read(rawValue, 0, rawValue.Length);
                            streamWhichMustNotBeDisposed.Seek(currentPosition, System.IO.SeekOrigin.Begin);

                            // A trailing zero terminator is dropped and the prefix is removed,
                            // which yields names like "IPM.Microsoft Schedule.MtgReq" as found in
                            // CalendarMessageClasses.
                            return System.Text.Encoding.UTF8.GetString(rawValue.Last() == 0
                                                                           ? rawValue.Take(rawValue.Length - 1).ToArray()
                                                                           : rawValue).Replace("Microsoft Mail v3.0 ", string.Empty);
                        }
                    }
                }
            }

            // Null means no message class attribute was found; IsCalendarRequest then returns
            // false.
            return null;
        }

        /// <summary>
        /// Checks if the mime part represents a TNEF file (by the content type) and parses it as such.
        /// </summary>
        /// <returns>True if this is a TNEF mime part or False if not.</returns>
        private static bool TryParseContentAsTnefPart(System.IO.Stream contentStream, string mediaType, out TnefPart tnefPart, out string messageClass)
        {
            try
            {
                // Load only yields a TnefPart when the media type is a TNEF type; anything else
                // returns false.
                if (MimeEntity.Load(ContentType.Parse(ParserOptions.Default, mediaType), contentStream) is TnefPart result)
                {
                    tnefPart = result;
                    messageClass = ReadMessageClass(result);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            tnefPart = null;
            messageClass = null;
            return false;
        }

        /// <summary>
        /// Checks if the mime part represents a TNEF file (by the content type) and parses it as such.
        /// </summary>
        /// <returns>True if this is a TNEF mime part or False if not.</returns>
        private bool TryParseContentAsTnefPart(out TnefPart tnefPart, out string messageClass)
        {
            return TryParseContentAsTnefPart(GetContentStream(), Headers.ContentType.MediaType, out tnefPart, out messageClass);
        }

        /// <summary>
        /// Clone the values of this instance onto the mimePart which is at least an instance of
        /// this type.
        /// </summary>
        /// <param name="mimePart">An instance of the same type or a type that extends this type to clone properties onto.</param>
        protected override void DeepClone(MimePart mimePart)
        {
            var tnefMimePart = (TnefMimePart)mimePart;

            if (_MultipartMimePart != null)
            {
                // The decoded container is deep-cloned so that edits to the clone do not affect
                // this part's children.
                tnefMimePart._MultipartMimePart = (MultipartMimePart)_MultipartMimePart.DeepClone();
            }

            if (_MessageClass != null)
            {
                tnefMimePart._MessageClass = _MessageClass;
            }

            base.DeepClone(mimePart);
        }
        #endregion

        /// <summary>
        /// Gets a <see cref="MimePart"/> instance correct attachment or null if the message containing
        /// this attachment should should be send with the attachment replaced.
        /// </summary>
        /// <returns>
        /// The <see cref="MimePart"/> or null.
        /// </returns>
        public override System.Threading.Tasks.Task<MimePart> GetCorrectMimePartOrNullAsync()
        {
            // Null is always returned, for every TNEF part.
            return System.Threading.Tasks.Task.FromResult((MimePart)null);
        }

        /// <summary>
        /// Converts a <see cref="BinaryMimePart"/> to a <see cref="TnefMimePart"/>.
        /// </summary>
        /// <param name="binaryMimePart">The <see cref="BinaryMimePart"/> to convert to a <see cref="TnefMimePart"/>.</param>
        /// <returns>The new <see cref="TnefMimePart"/>.</returns>
        public static TnefMimePart FromBinaryMimepart(BinaryMimePart binaryMimePart)
        {
            // The media type is fixed as application/ms-tnef, so the content is decoded as TNEF
            // whatever the source headers say.
            var hasTnefPart = TryParseContentAsTnefPart(
                binaryMimePart.GetContentStream(),
                "application/ms-tnef",
                out var tnefPart,
                out var messageClass);

            MultipartMimePart multipartMimePart;
            if (!hasTnefPart || !TryExtractAttachments(tnefPart, out multipartMimePart))
            {
                multipartMimePart = null;
            }

            var tnefMimePart = new TnefMimePart(binaryMimePart.Headers)
                               {
                                   _MessageClass = messageClass,
                                   _MultipartMimePart = multipartMimePart,
                                   RawContent = binaryMimePart.RawContent
                               };

            // The original content stream is kept, so an unchanged part still serializes as its
            // source bytes.
            tnefMimePart.SetContentStream(binaryMimePart.GetContentStream());

            return tnefMimePart;
        }
    }
}
