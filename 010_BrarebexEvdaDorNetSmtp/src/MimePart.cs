using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

using InfiniTec.Collection.Generic;
using InfiniTec.IO;

using Brarebex.Asn1.Primitives;
using Brarebex.Collections.Generic;
using Brarebex.IO;
using Brarebex.EvdaDor.Cryptography.Cms;
using Brarebex.EvdaDor.Cryptography.OpenPgp;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.Text;

#pragma warning disable 1591

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Represents an atomic part of a MIME message.
    /// </summary>
    public abstract class MimePart : IDisposable, IMimepartMetadata
	{
        /// <summary>
        /// Number of leading non-header lines ReadHeaderLines skips before it gives up and rewinds.
        /// </summary>
        private const int HeaderLinesPeekLimit = 5;

        private SmtpHeaderCollection _Headers = new SmtpHeaderCollection();
        private bool _HeadersEndWithLineBreak = true;
        private readonly Dictionary<string, object> _Metadata = new Dictionary<string, object>();
        /// <summary>
        /// Returns the SHA 256 Hash of this mimepart.
        /// </summary>
        public byte[] Sha256Hash { get; protected set; }

        /// <summary>
        /// The content of this MimePart in an underlying stream.
        /// </summary>
        [CanBeNull]
        protected internal virtual Stream RawContent { get; set; }

        /// <summary>
        /// Indicates whether this MimePart contains a message body or not.
        /// </summary>
        protected bool IsBodyPresent { get; set; }

        protected LineEndingType LineEndingType { get; private set; }

        public static Encoding FallbackSourceEncoding { get; set; } = Encoding.Default;

        /// <summary>
        /// A unique identifier that can be used to identify this mimepart even as it is transformed in other objects.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Provides a list of Urls that were detected within the MimePart.
        /// </summary>
        public IEnumerable<Uri> DetectedUrls { get; private set; } = Enumerable.Empty<Uri>();

        /// <summary>
		/// Initializes a new instance of the MimePart class.
		/// </summary>
		protected MimePart()
        {
            IsMimepartPromotionEnabled = true;
        }

        /// <summary>
        /// Initializes a new instance of the MimePart class with a copy of the given headers.
        /// </summary>
        /// <param name="headers">The headers of the mime part.</param>
        protected MimePart(SmtpHeaderCollection headers) : this()
        {
            _Headers = new SmtpHeaderCollection(headers);
        }

		static MimePart()
		{
			// Registers the default headers once, before any part of this type is created or
			// parsed.
			WellKnownHeaders.RegisterDefaultHeaders();
        }

		public bool WasDecrypted { get; set; }

		/// <summary>
		/// Indicates if double byte character sets should be ignored when detecting the code page used for decoding textual MimeParts for which no explicit source encoding is set.
		/// This setting might become obsolete in a future version.
		/// </summary>
		public static bool DisableDoubleByteCharacterSetsInEncodingDetection { get; set; }

		/// <summary>
		/// Indicates whether a message specific MimePart may be changed into more generic MimePart type, e.g. if a MimePart is some specific xml file, it may be converted into a GenericMimePart if needed after setting to true.
		/// </summary>
		[PublicAPI]
		public static bool IsMimepartPromotionEnabled { get; set; }

        /// <summary>
        /// Represents a read-only collection of all the headers in the MimePart.
        /// </summary>
        public virtual SmtpHeaderCollection Headers
		{
			get { return _Headers; }
			protected internal set { _Headers = value; }
		}

		/// <summary>
		/// Gets a boolean value indicating whether the headers of this MimePart have been modified by the user.
        /// This does not apply to the mimepart.
		/// </summary>
		public virtual bool HasChanges
		{
			get { return Headers.Changed; }
		}

        /// <summary>
        /// Gets or sets a boolean value indicating whether the mimepart content was modified by EvdaDor.
        /// </summary>
        public bool IsContentModified
        {
            get
            {
                // Repeated headers are merged with a space, so two "true" values read as "true
                // true". bool.TryParse rejects that, and the getter returns false.
                return Headers.TryGetValue("X-EvdaDor-ModifiedContent", out var value, MultipleHeaderHandling.Merge, " ")
                       && bool.TryParse(value, out bool modified)
                       && modified;
            }
            private set
            {
                // Removing every copy first leaves at most one header after a set. Setting false
                // only removes it.
                Headers.RemoveAll(x => string.Equals(x, "X-EvdaDor-ModifiedContent", StringComparison.OrdinalIgnoreCase));
                if (value)
                {
                    Headers.Add("X-EvdaDor-ModifiedContent", "true", DuplicateHeaderOption.Merge, LineBreakHandling.Soft);
                }
            }
        }

        /// <summary>
        /// The file name of this MimePart, taken from the content disposition or the content type.
        /// </summary>
        public virtual string Filename
        {
            get
            {
                // The Content-Disposition file name takes precedence. The Content-Type name is
                // used only when that file name is null or empty.
                if (!Headers.ContentDisposition.FileName.IsNotNullOrEmpty())
                {
                    return Headers.ContentType.ContentName;
                }

                return Headers.ContentDisposition.FileName;
            }
        }

        string IMimepartMetadata.MediaType
        {
            get
            {
                if (Headers.DetectedContentType != null)
                {
                    return Headers.DetectedContentType.MediaType;
                }

                // Detection runs on demand. When it sets no type, each access repeats the attempt
                // and returns the declared media type.
                DetectContentType();
                if (Headers.DetectedContentType == null)
                {
                    return Headers.ContentType.MediaType;
                }

                return Headers.DetectedContentType.MediaType;
            }
        }

        /// <summary>
        /// Indicates whether this MimePart is an attachment.
        /// </summary>
        public virtual bool IsAttachment
        {
            get
            {
                // Any part that is not inline counts as an attachment. An inline part also counts
                // when it has a file name but no Content-ID.
                return !Headers.ContentDisposition.IsInline
                       || Filename.IsNotNullOrEmpty() && !Headers.Contains<SimpleSmtpHeader>(WellKnownHeaders.ContentId);
            }
        }

        /// <summary>
        /// Attempts to retrieve metadata information for a mimepart.
        /// </summary>
        /// <typeparam name="T">The type of the metadata, e.g. string, int, etc.</typeparam>
        /// <param name="name">The key under which the metadata is stored.</param>
        /// <param name="value">The value of the metadata.</param>
        /// <param name="defaultValue">An alternative value that is set when there is no metadata for the given name.</param>
        /// <returns>Returns true if meta data was found, otherwise false.</returns>
        public bool GetMetaData<T>(string name, out T value, [CanBeNull] T defaultValue = default(T))
        {
            if (_Metadata.TryGetValue(name, out var objectValue))
            {
                // The cast throws if the stored value is not a T. A missing name is not an error;
                // it yields defaultValue and false.
                value = (T) objectValue;
                return true;
            }

            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Set a metadata value.
        /// </summary>
        /// <typeparam name="T">Type of the metadata.</typeparam>
        /// <param name="name">key for the metadata. May not be null.</param>
        /// <param name="value">value for the metadata. May not be null.</param>
        public void SetMetaData<T>(string name, T value)
        {
            // Any existing value under the same name is overwritten.
            _Metadata[name] = value;
        }

        /// <summary>
        /// Parses header lines from a stream.
        /// </summary>
        /// <param name="input">The stream with the header lines to parse.</param>
        /// <returns>A SmtpHeaderCollection based upon the stream.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input is null.</exception>
        public static SmtpHeaderCollection ParseHeaders(Stream input)
        {
            if (input == null)
			{
				throw new ArgumentNullException("input");
			}

            SmtpHeaderCollection headerCollection;
            using (LineReader reader = new LineReader(input))
			{
                headerCollection = new SmtpHeaderCollection();
                // Only header lines are wanted here, so the empty-part notification is ignored.
                headerCollection.Parse(ReadHeaderLines(reader, _ => { }));
            }

            return headerCollection;
        }

        /// <summary>
        /// Parses header lines from a stream.
        /// </summary>
        /// <param name="input">The stream with the header lines to parse.</param>
        /// <returns>A SmtpHeaderCollection based upon the stream.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input is null.</exception>
        public static SmtpHeaderCollection ParseHeaders(TextReader input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            var headerCollection = new SmtpHeaderCollection();
            // No peek limit or rewind applies here; every line ReadLines yields is passed to
            // Parse.
            headerCollection.Parse(input.ReadLines());

            return headerCollection;
        }

        public virtual MimePart CanonicalizeForSigning()
        {
            return this;
        }

        /// <summary>
        /// Detects the true content type of the file.
        /// </summary>
        public virtual void DetectContentType()
        {
            // Only parts implementing IBinaryReadable are inspected. For other parts, and for
            // empty ones, no detected type is set.
            if (!(this is IBinaryReadable binaryMimePart))
            {
                return;
            }

            if (binaryMimePart.Size == 0)
            {
                return;
            }

            using (var stream = binaryMimePart.GetContentStream())
            {
                if (stream.Length == 0)
                {
                    return;
                }

                var result = MimeDetection.DetectMimeTypeAndUrls(stream);
                // A null URL result from detection becomes an empty sequence, so DetectedUrls is
                // never null.
                DetectedUrls = result.Item2?.MaterializeIfRequired() ?? Enumerable.Empty<Uri>();
                // A part declared as text/html that the detector sees as text/plain keeps its
                // declared type. Any other result replaces the media type and drops all
                // Content-Type parameters.
                if (Headers.ContentType.IsOfMediaType("text/html") &&
                    MediaTypes.IsOfMediaType(result.Item1, "text/plain"))
                {
                    Headers.SetDetectedContentType(Headers.ContentType);
                }
                else
                {
                    var changedContentType = Headers.ContentType.ChangeMediaType(
                        result.Item1,
                        Array.Empty<HeaderParameter>());
                    Headers.SetDetectedContentType(changedContentType);
                }
            }
        }

        /// <summary>
        /// Serializes this MimePart's headers and content to an output stream.
        /// </summary>
        /// <param name="stream">The stream that will be used as a destination.</param>
        /// <param name="serializationOptions">Serialization options. Default is SerializationOptions.None.</param>
        public virtual async System.Threading.Tasks.Task<bool> SerializeAsync(Stream stream, SerializationOptions serializationOptions = SerializationOptions.None)
		{
            if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

            await SerializeHeadersAsync(stream, serializationOptions);
            // When RawContent is present it takes precedence over SerializeContentAsync, so only
            // header changes reach the output until RawContent is replaced or cleared.
            if (RawContent != null)
            {
                // An empty RawContent writes nothing and returns IsBodyPresent, which tells the
                // caller whether a body counts as present.
                if (RawContent.Length == 0)
                {
                    return IsBodyPresent;
                }

                // Rewinds because the stream may already have been read.
                RawContent.Seek(0, SeekOrigin.Begin);
                await RawContent.CopyToExAsync(stream, CancellationToken.None);
                return true;
            }

            return await SerializeContentAsync(stream, serializationOptions);
        }

        /// <summary>
        /// Serializes the MimePart content to a stream.
        /// </summary>
        public abstract System.Threading.Tasks.Task<bool> SerializeContentAsync(Stream outputStream, SerializationOptions serializationOptions);

        protected internal abstract void Parse(ILineReader reader, int nestingLevel);

        protected Task SerializeHeadersAsync(Stream stream, SerializationOptions serializationOptions)
        {
            return SerializeHeadersAsync(stream, serializationOptions, Headers);
        }

        protected async Task SerializeHeadersAsync(Stream stream, SerializationOptions serializationOptions, [NotNull] SmtpHeaderCollection headers)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            // Use the original line ending type for signature validation, as signatures may not verify if the line endings do not match.
            var writer = new StreamWriter(stream)
            {
                NewLine = (serializationOptions.HasFlag(SerializationOptions.SerializeForSignatureValidation) && LineEndingType != LineEndingType.Unknown
                        ? LineEndingType
                        : LineEndingType.CrLf).GetLineEnding()
            };

            await headers.SerializeAsync(writer);

            // Writes the blank line that separates headers from body. It is skipped only for a
            // parsed empty part whose header block had no final line break.
            if (_HeadersEndWithLineBreak)
            {
                await writer.WriteLineAsync();
            }

            // The writer is not disposed, so the stream stays open for the body. The flush must
            // happen before returning because the body is copied straight to the stream afterwards
            // and would otherwise land ahead of buffered header text.
            await writer.FlushAsync();
        }

        /// <summary>
        /// Modifies the MimePart to only include 7 bit characters (downgrades it so that it represents if it was an old mail).
        /// </summary>
        public virtual void DowngradeTo7Bit()
        {
        }

        /// <summary>
        /// Indicates whether the mimePart was downgraded to 7Bit.
        /// </summary>
        public abstract bool WasDowngradedTo7Bit { get; }

        /// <summary>
        /// Parses a MimePart in its serialized form.
        /// </summary>
        /// <returns>A new MimePart object that represents a message or MimePart that was previously serialized.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the parameter mimePartData is null.</exception>
        [NotNull]
        protected static MimePart ParseMimePart([NotNull] byte[] mimePartData)
		{
			if (mimePartData == null)
			{
				throw new ArgumentNullException("mimePartData");
			}

			// After writing, the stream is rewound so parsing starts at the first byte.
			Stream mimePartStream = MailStorage.Current.GetStorageStream(mimePartData.Length);
			mimePartStream.Write(mimePartData, 0, mimePartData.Length);
			mimePartStream.Seek(0, SeekOrigin.Begin);

			using (LineReader reader = new LineReader(mimePartStream))
			{
				return ParseMimePart(reader, 0);
			}
		}

		/// <summary>
		/// Parses a MimePart in its serialized form.
		/// </summary>
		/// <returns>
		/// A new MimePart object that represents a message or MimePart that was previously serialized.
		/// </returns>
		protected static MimePart ParseMimePart(ILineReader reader, int nestingLevel)
		{
			return ParseMimePart(reader, null, null, nestingLevel);
		}

        /// <summary>
        /// Parses a MimePart.
        /// </summary>
        /// <param name="reader">The reader to read lines from.</param>
        /// <param name="contentType">The mime type of the content.</param>
        /// <param name="headers">The headers of the mime part.</param>
        /// <param name="nestingLevel">The current nesting depth of the mime part.</param>
        protected static MimePart ParseMimePart([NotNull] ILineReader reader, [CanBeNull] string contentType, [CanBeNull] SmtpHeaderCollection headers = null, int nestingLevel = 0)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			bool mimepartIsEmpty = false;
			bool headersEndWithLineBreak = true;

			// Each nested part adds one level, and at 150 parsing stops with
			// MimeDecodingException. This bounds recursion on deeply nested input.
			if (nestingLevel >= 150)
			{
				throw new MimeDecodingException();
			}
			
			if (headers == null)
			{
				// The position before the headers is saved so they can be read a second time in
				// their declared charset.
				reader.RecordPosition();
				
				headers = new SmtpHeaderCollection();
				headers.Parse(ReadHeaderLines(reader, b =>
				{
					mimepartIsEmpty = true;
					if (!b)
					{
						headersEndWithLineBreak = false;
					}
				}));

				// Headers are first read with the reader's current encoding. They are discarded
				// and parsed again only if non-ASCII bytes were seen and the Content-Type charset
				// is not ASCII.
				if (reader.NonAsciiCharactersoccurred)
				{
					Encoding headerCharset = headers.ContentType.ContentEncoding;

                    if (!Encoding.ASCII.Equals(headerCharset))
					{
						headers = new SmtpHeaderCollection();

						reader.SeekToSavedPosition();

						reader.SetEncoding(headerCharset);

						headers.Parse(ReadHeaderLines(reader, b =>
						{
							mimepartIsEmpty = true;

							if (!headersEndWithLineBreak)
							{
								headersEndWithLineBreak = false;
							}
						}));
					}
				}
			}

			if (string.IsNullOrEmpty(contentType))
			{
				contentType = headers.ContentType.MediaType;
			}

			MimePart mimePart = CreateMimePart(contentType, headers);
            // Every part created here records CRLF. SerializeHeadersAsync uses this value only
            // when serializing for signature validation.
            mimePart.LineEndingType = LineEndingType.CrLf;

            // This position is taken after the headers, so RawContent holds only the body. Headers
            // are written separately from Headers on serialization, so header edits still take
            // effect.
            long startPosition = reader.StreamPosition;

            if (!mimepartIsEmpty)
			{
				reader.ResetStartOffset();

				bool charsetWasSwitched = false;
				// Quoted-printable and Base64 bodies are ASCII on the wire, so the charset switch
				// applies only to other transfer encodings. It is reverted after the nested parse
				// so the enclosing part keeps reading in its own encoding.
				if (!Encoding.ASCII.Equals(headers.ContentType.ContentEncoding) && 
					headers.TransferEncoding != TransferEncoding.QuotedPrintable && 
					headers.TransferEncoding != TransferEncoding.Base64)
				{
					charsetWasSwitched = true;
					reader.SetEncoding(headers.ContentType.ContentEncoding);
				}

				mimePart.Parse(reader, nestingLevel + 1);

				if (charsetWasSwitched)
				{
					reader.RevertEncoding();
				}
			}
			else
			{
				// An empty part has no body. Remembering whether its header block ended with a
				// line break lets serialization reproduce the missing final line.
				mimePart._HeadersEndWithLineBreak = headersEndWithLineBreak;
			}

			long endPosition = reader.StreamPosition;

			long mimePartLength = endPosition - startPosition;

            // A negative length means the reader ended before the point where the body began, and
            // the part is treated as undecodable.
            if (mimePartLength < 0)
			{
				throw new MimeDecodingException("The message could not be decoded.");
			}

			mimePart.RawContent = new BoundStream(reader.Stream, startPosition, mimePartLength);

            if (IsMimepartPromotionEnabled)
            {
                // This overwrites the position saved before the headers, which is no longer
                // needed. Restoring it afterwards keeps any reading done by the promotion from
                // moving the reader the caller continues from.
                reader.RecordPosition();
                mimePart = EnsureMimeTypeIsCorrect(mimePart);
                reader.SeekToSavedPosition();
            }

			return mimePart;
		}

        private static MimePart EnsureMimeTypeIsCorrect([NotNull] MimePart mimePart)
        {
            // Blocks on the async check so parsing stays synchronous. The replacement part takes
            // over the same RawContent stream object.
            var correctMimepart = mimePart.GetCorrectMimePartOrNullAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (correctMimepart == null)
            {
                return mimePart;
            }

            correctMimepart.RawContent = mimePart.RawContent;
            return correctMimepart;
        }

        public virtual Task<MimePart> GetCorrectMimePartOrNullAsync()
        {
            return Task.FromResult((MimePart)null);
        }

        public static MimePart CreateMimePart(SmtpHeaderCollection headers)
        {
            return CreateMimePart(headers.ContentType.MediaType, headers);
        }

        /// <summary>
        /// The first matching rule wins, so order matters. The signed and encrypted checks read
        /// headers.ContentType, while the other rules use the contentType argument, which can
        /// differ when a caller passes one.
        /// </summary>
        public static MimePart CreateMimePart(string contentType, SmtpHeaderCollection headers)
        {
            if (contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                if (MediaTypes.IsOfMediaType(contentType, "text/calendar"))
                {
                    return new CalendarMimePart(headers);
                }
                else
                {
                    return new TextMimePart(headers);
                }
            }
            
            if (MediaTypes.IsOfMediaType(contentType, "message/") || MediaTypes.IsOfMediaType(contentType, "text/rfc822-headers"))
            {
                return new NestedMessageMimePart(headers);
            }
            
            if (MultipartSignedMimePart.IsMultipartSignedMimePart(headers.ContentType))
            {
                return new MultipartSignedMimePart(headers);
            }
            
            if (MultipartEncryptedMimePart.IsMultipartEncryptedMimePart(headers.ContentType))
            {
                return new MultipartEncryptedMimePart(headers);
            }
            
            if (contentType.StartsWith("application/pkcs7-mime", StringComparison.OrdinalIgnoreCase) || 
                contentType.StartsWith("application/x-pkcs7-mime", StringComparison.OrdinalIgnoreCase) ||
                contentType.StartsWith("application/pkcs7-signature", StringComparison.OrdinalIgnoreCase) ||
                contentType.StartsWith("application/x-pkcs7-signature", StringComparison.OrdinalIgnoreCase))
            {
                return new CmsMimePart(headers);
            }
            
            // An octet-stream part becomes a CmsMimePart only when its chosen file name ends in
            // .p7m, .p7z or .p7c. Every other octet-stream part ends as a BinaryMimePart, either
            // here or through the final fallback.
            if (contentType.StartsWith("application/octet-stream", StringComparison.OrdinalIgnoreCase))
            {
                // Some file types are incorrectly declared as "application/octet-stream" by Outlook. Some programs check this value and do not perform the desired action.
                // EvdaDor checks the file name extension to avoid this.
                if (!string.IsNullOrEmpty(headers.ContentDisposition?.FileName) || !string.IsNullOrEmpty(headers.ContentType.ContentName))
                {
                    // When both names are present, the Content-Type name wins. The
                    // Content-Disposition file name is used only when the Content-Type name is
                    // empty.
                    var fileName = string.IsNullOrEmpty(headers.ContentType.ContentName) && headers.ContentDisposition != null
                        ? headers.ContentDisposition.FileName
                        : headers.ContentType.ContentName;

                    if (!IsCmsFile(fileName))
                    {
                        return new BinaryMimePart(headers);
                    }

                    return new CmsMimePart(headers);
                }
            }
            
            // A multipart type without a boundary parameter cannot be split, so it falls through
            // to BinaryMimePart.
            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)
                && headers.ContentType.Boundary != null)
            {
                return new MultipartMimePart(headers, null);
            }
            
            // Matches both "application/ms-tnef" and "application/vnd.ms-tnef". Unlike the earlier
            // prefix tests, these comparisons are case-sensitive.
            if (contentType.StartsWith("application/") && contentType.EndsWith("ms-tnef"))
            {
                return new TnefMimePart(headers);
            }
            
            return new BinaryMimePart(headers);
        }

        private static bool IsCmsFile(string fileName)
        {
            if (fileName.IsNullOrEmpty())
            {
                return false;
            }

            // The extension includes the dot and is compared case-insensitively, e.g.
            // "scan.PDF.P7M" gives ".P7M", which matches. A name without a dot has no extension
            // and returns false.
            var dotPosition = fileName.LastIndexOf(".", StringComparison.Ordinal);
            var extension = dotPosition != -1 ? fileName.Substring(dotPosition) : string.Empty;

            return extension.IsNotNullOrEmpty() &&
                   (extension.Equals(".p7m", StringComparison.OrdinalIgnoreCase)
                    || extension.Equals(".p7z", StringComparison.OrdinalIgnoreCase)
                    || extension.Equals(".p7c", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
		/// Parses a MimePart.
		/// </summary>
		/// <returns>A new MimePart object that represents a message or MimePart.</returns>
		public static MimePart Parse(ILineReader reader)
		{
			return ParseMimePart(reader, null, null, 0);
		}

        // Reads header lines from the reader. If no headers are found within the first lines, the reader is reset to its start position.
        private static IEnumerable<string> ReadHeaderLines(ILineReader reader,  [InstantHandle] Action<bool> reportEmptyMimepart)
        {
            // The callback and the rewinds run only while the sequence is being enumerated, so a
            // caller must consume it fully before reading any flag the callback sets.
            if (reportEmptyMimepart == null)
            {
                throw new ArgumentNullException(nameof(reportEmptyMimepart));
            }

            int initialBodyLineCount = 0;
            long startPosition = reader.StreamPosition;
            bool headersFound = false;
            // Lines that are not headers and come before the first header are skipped, not
            // yielded. Once a header is seen, every further line is yielded until a blank line,
            // which ends the block and leaves the reader just past it.
            for (var currentLine = reader.ReadLine(); ; currentLine = reader.ReadLine())
            {
                if (string.IsNullOrEmpty(currentLine))
                {
                    if (currentLine == null)
                    {
                        // At end of input the part counts as empty (headers only, or nothing at
                        // all), and the callback gets whether the last line ended with a line
                        // break. If only non-header lines were seen, the reader is rewound instead
                        // and nothing is reported.
                        if (headersFound || initialBodyLineCount <= 0)
                        {
                            reportEmptyMimepart(reader.LastLineReadEndsWithLineBreak);
                        }
                        else
                        {
                            reader.StreamPosition = startPosition;
                        }
                    }

                    yield break;
                }

                if (headersFound || SmtpHeaderCollection.IsHeaderLine(currentLine))
                {
                    headersFound = true;
                    yield return currentLine;
                }
                else
                {
                    // Up to HeaderLinesPeekLimit (5) leading non-header lines are tolerated. The
                    // sixth ends the search, and the reader is rewound so those lines are read
                    // again as body.
                    if (++initialBodyLineCount > HeaderLinesPeekLimit)
                    {
                        break;
                    }
                }
            }

            reader.StreamPosition = startPosition;
        }

        /// <summary>
        /// Extracts an enumeration of header lines (with line break).
        /// </summary>
        /// <param name="stream">Stream containing the mail.</param>
        /// <returns>Enumeration of header lines.</returns>
        public static IEnumerable<string> ExtractHeaderLines(Stream stream)
        {
            using (var lineReader = new LineReader(stream))
            {
                foreach (string headerLine in ReadHeaderLines(lineReader, _ => { }))
                {
                    yield return headerLine;
                }
            }
        }

        public virtual Int32? ContentSize
        {
            get
            {
                if (RawContent == null)
                {
                    return null;
                }

                return (int)RawContent.Length;
            }
        }

        /// <summary>
        /// A part without RawContent reports a size of 0.
        /// </summary>
        long IMimepartMetadata.Size => ContentSize.GetValueOrDefault();

        #region IDisposable Members

        /// <summary>
		/// Releases the resources used by this MimePart instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		protected abstract void Dispose(bool disposing);

        public MimePart DeepClone()
		{
            var result = CreateInstanceForCloning();
			DeepClone(result);
			return result;
		}

		protected virtual void DeepClone([NotNull] MimePart mimePart)
		{
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }

            mimePart._Headers = _Headers.DeepClone();
            mimePart.DetectedUrls = DetectedUrls.ToArray();
            mimePart.Sha256Hash = Sha256Hash;
			mimePart._HeadersEndWithLineBreak = _HeadersEndWithLineBreak;
			mimePart.LineEndingType = LineEndingType;
			mimePart.IsBodyPresent = IsBodyPresent;
			mimePart.WasDecrypted = WasDecrypted;
            // The Id is copied, so the clone and its source report the same Id.
            mimePart.Id = Id;
            // Metadata values and the Sha256Hash array are shared by reference with the source.
            mimePart._Metadata.AddRange(_Metadata);

            // Do some casting dance so we can use the exisiting methods to deep clone the underlying stream.
            var hybridMemoryStream = RawContent as ClonableHybridMemoryStream;
            // Only ClonableHybridMemoryStream and BoundStream contents are cloned here. Any other
            // RawContent type is not carried over by this method.
            if (hybridMemoryStream != null)
            {
                mimePart.RawContent = MailStorage.Current.CreateClonedStream(RawContent);
                return;
            }

            var boundStream = RawContent as BoundStream;
            if (boundStream != null)
            {
                mimePart.RawContent = boundStream.DeepClone();
            }
        }

        protected abstract MimePart CreateInstanceForCloning();

        protected async Task<bool> SerializeRawContent(Stream stream)
        {
            // RawContent must not be null when this is called.
            if (RawContent.Length == 0)
            {
                return IsBodyPresent;
            }

            RawContent.Seek(0, SeekOrigin.Begin);
            await RawContent.CopyToExAsync(stream, CancellationToken.None);

            return true;
        }

        /// <summary>
        /// Marks that the content of this mimepart was modified by EvdaDor.
        /// </summary>
        public void MarkContentAsModified()
        {
            // The setter is private, so this mark cannot be cleared through the public API.
            IsContentModified = true;
        }
    }
}
