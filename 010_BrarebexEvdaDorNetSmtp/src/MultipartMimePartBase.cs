using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.Collections.Generic;
using Brarebex.IO;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Abstract base class for multi part mime messages.
    /// </summary>
    public abstract class MultipartMimePartBase : MimePart, IEnumerable<MimePart>, IMimePartWithChildren
    {
        private readonly object _ReplaceLock = new object();
        /// <summary>
        /// This is a counter changed with Interlocked rather than a flag, so overlapping
        /// SerializeAsync calls each hold it until the last one finishes.
        /// </summary>
        private int _IsSerializing;
        /// <summary>
        /// This is set when no child part could be read; serialization then writes the raw content
        /// unchanged instead of rebuilding the parts.
        /// </summary>
        private bool _IsMalformed;

        /// <summary>
        /// Gets a value indicating whether one or more of the child mimeparts have changed or if the mimepart collection contains changed headers.
        /// </summary>
        public override bool HasChanges => base.HasChanges || Children.HasChanges || this.Any(x => x.HasChanges);

        /// <summary>
        /// The epilogue of this mime part.
        /// </summary>
        public string Epilogue { get; set; } = "\r\n";

        /// <summary>
        /// The children of this mime part.
        /// </summary>
        public MimePartCollection Children { get; private set; } = new MimePartCollection();

        /// <summary>
        /// Initializes this instance with a set of headers and children.
        /// </summary>
        /// <param name="headers">The headers identifying this <see cref="MultipartMimePart"/>.</param>
        /// <param name="children">The child parts that this <see cref="MultipartMimePart"/> includes.</param>
        protected MultipartMimePartBase(SmtpHeaderCollection headers, IEnumerable<MimePart> children = null) : base(headers)
        {
            if (children != null)
            {
                this.Children = new MimePartCollection(children);
            }
        }

        /// <summary>
        /// Creates a clone of this instance with its runtime type being <see cref="MultipartMimePart"/>.
        /// </summary>
        protected MultipartMimePart ToSimpleMultipartMimePart()
        {
            // The headers and children are passed on rather than deep cloned, and the malformed
            // state is carried over so the copy serializes the same way.
            return new MultipartMimePart(Headers, Children)
            {
                _IsMalformed = _IsMalformed
            };
        }

        /// <summary>
        /// Initializes this instance with a set of headers and children.
        /// </summary>
        /// <param name="children">The child parts that this <see cref="MultipartMimePart"/> includes.</param>
        protected MultipartMimePartBase(IEnumerable<MimePart> children = null)
        {
            if (children != null)
            {
                this.Children = new MimePartCollection(children);
            }
        }

        /// <summary>
        /// Gets the preamble of the mime part. May be null.
        /// </summary>
        public string Preamble { get; protected set; }

        /// <summary>
        /// Gets the number of child parts.
        /// </summary>
        public int Count => this.Children.Count;

        /// <summary>
        /// Removes all elements that match the conditions defined by the specified predicate.
        /// </summary>
        /// <param name="match">The <see cref="T:System.Predicate`1"/> delegate that defines the conditions of the elements to remove.</param>
        public void RemoveAll(Predicate<MimePart> match)
        {
            EnsureNotSerializing();

            Children.RemoveAll(match);
        }

        /// <summary>
        /// Replaces <paramref name="oldPart"/> with <param name="newPart"></param>
        /// </summary>
        /// <param name="oldPart">The <see cref="MimePart"/> to replace.</param>
        /// <param name="newPart">The <see cref="MimePart"/> to insert where <paramref name="oldPart"/> was located.</param>
        public void Replace(MimePart oldPart, MimePart newPart)
        {
            lock (_ReplaceLock)
            {
                // The index is looked up before removal so the new part takes exactly the old
                // part's position; an unknown old part leaves the list unchanged.
                int index = Children.IndexOf(oldPart);
                if (index < 0)
                    return;

                // This check stays inside the lock, after the lookup, so a part that is not found
                // never throws even while serializing.
                EnsureNotSerializing();

                Children.Remove(oldPart);
                Children.Insert(index, newPart);
            }
        }

        /// <inheritdoc/>
        public IEnumerator<MimePart> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        // ReSharper disable once MemberHidesStaticFromOuterClass
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerable<MimePart> IMimePartWithChildren.GetChildren()
        {
            return Children;
        }

        /// <inheritdoc />
        protected sealed override void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Only managed cleanup is done here; each child is disposed before the list is
            // cleared.
            if (Children == null)
                return;

            foreach (MimePart child in Children)
            {
                child.Dispose();
            }
            Children.Clear();
        }

        /// <inheritdoc/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"), SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        protected internal override void Parse(ILineReader reader, int nestingLevel)
        {
            // The bound reader stops at the boundary lines, so the preamble, each child and the
            // epilogue are read as separate sections in this order.
            BoundLineReader boundLineReader = new BoundLineReader(reader, Headers.ContentType.Boundary);

            Preamble = ReadPreambleOrEpilogue(boundLineReader, false);
            // ReadNestedMimeParts is lazy; the collection constructor must enumerate it before the
            // epilogue is read, or the epilogue would take the children's lines.
            Children = new MimePartCollection(ReadNestedMimeParts(boundLineReader, nestingLevel));
            Epilogue = ReadPreambleOrEpilogue(boundLineReader, true);

            IsBodyPresent = true;
        }

        /// <inheritdoc/>
        public override int? ContentSize => Children.Sum(c => c.ContentSize);

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private IEnumerable<MimePart> ReadNestedMimeParts(BoundLineReader reader, int nestingLevel)
        {
            // A body that has no boundary before its end, or that starts at the closing boundary,
            // counts as malformed and gives no children.
            if (!reader.HasMoreData() || reader.FinalBoundaryReached)
            {
                _IsMalformed = true;
                yield break;
            }

            do
            {
                long currentPosition = reader.StreamPosition;
                // In multipart/digest a child without its own Content-Type defaults to
                // message/rfc822, not text/plain.
                yield return Headers.ContentType.MediaType.Equals("multipart/digest", StringComparison.OrdinalIgnoreCase) ? MimePart.ParseMimePart(reader, "message/rfc822", null, nestingLevel) : MimePart.ParseMimePart(reader, nestingLevel);
                if (!reader.HasMoreData())
                    break;

                if (!reader.FinalBoundaryReached)
                {
                    // If a child read consumed nothing and no closing boundary was seen, the loop
                    // would never end, so decoding is aborted.
                    if (currentPosition == reader.StreamPosition)
                    {
                        throw new MimeDecodingException();
                    }
                    continue;
                }
                break;
            } while (true);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Text.StringBuilder.AppendLine"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"), SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Text.StringBuilder.AppendLine")]
        private static string ReadPreambleOrEpilogue(ILineReader reader, bool includeCrlfFromLastLine)
        {
            StringBuilder builder = new StringBuilder();

            // For the epilogue, the line break that ended the closing boundary line belongs to the
            // epilogue text.
            bool crlfInsertedAtBeginning = reader.CurrentLineEndsWithLineBreak && includeCrlfFromLastLine;
            if (crlfInsertedAtBeginning)
            {
                builder.Append("\r\n");
            }

            bool firstLine = true;
            bool lastLineEndedWithLineBreak = false;
            do
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    if (lastLineEndedWithLineBreak)
                    {
                        builder.Append("\r\n");
                    }

                    // Without any line and without a leading break the result is null rather than
                    // an empty string, so serialization writes nothing for it.
                    return crlfInsertedAtBeginning ? builder.ToString() : null;
                }

                // Only the break of the last line read is kept; every earlier break is restored by
                // the AppendLine before the next line.
                lastLineEndedWithLineBreak = reader.LastLineReadEndsWithLineBreak;

                if (!firstLine)
                {
                    builder.Append("\r\n");
                }

                builder.Append(line);
                firstLine = false;
                crlfInsertedAtBeginning = true;
            } while (true);
        }

        /// <summary>
        /// Serializes this <see cref="MimePart"/> as canonicalized <see cref="MimePart"/>, intended to be used when computing signatures or hashes.
        /// </summary>
        /// <returns>The new <see cref="MimePart"/> instance containing the canonicalized content.</returns>
        public override MimePart CanonicalizeForSigning()
        {
            var instance = (MultipartMimePartBase)DeepClone();

            // Restructuring is not supported for signing part, thus we need to ensure to not to add the epilogue again
            instance.Epilogue = "\r\n";

            return instance;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"), SuppressMessage("Microsoft.Globalization", "CA1304:Specify CultureInfo", MessageId = "System.String.ToLower")]
        public override async Task<bool> SerializeAsync(Stream stream, SerializationOptions serializationOptions = SerializationOptions.None)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // ReSharper disable once InconsistentlySynchronizedField
            Interlocked.Increment(ref _IsSerializing);

            try
            {
                await SerializeHeadersAsync(stream, serializationOptions);
                return await SerializeContentAsync(stream, serializationOptions);
            }
            finally
            {
                Interlocked.Decrement(ref _IsSerializing);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private async Task SerializeChildrenAsync(Stream stream, SerializationOptions serializationOptions, TextWriter writer)
        {
            string boundary = "--" + Headers.ContentType.Boundary;

            foreach (MimePart child in Children)
            {
                await writer.WriteLineAsync(boundary);
                // The writer shares the stream with the child, so the boundary must be flushed
                // before the child writes directly to the stream.
                await writer.FlushAsync();

                if (await child.SerializeAsync(stream, serializationOptions))
                {
                    await writer.WriteLineAsync();
                }
            }
            // The closing delimiter is the boundary followed by "--", with no line break; any
            // break that follows comes from the epilogue.
            await writer.WriteAsync(boundary);
            await writer.WriteAsync("--");
        }

        /// <inheritdoc/>
        public override bool WasDowngradedTo7Bit => Children.Any(x => x.WasDowngradedTo7Bit);

        /// <inheritdoc/>
        public override void DowngradeTo7Bit()
        {
            foreach (MimePart child in this.Children)
            {
                child.DowngradeTo7Bit();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"), SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public sealed override async Task<bool> SerializeContentAsync(Stream outputStream, SerializationOptions serializationOptions)
        {
            // Malformed parts are written back byte for byte; true means some content was written.
            if (_IsMalformed)
            {
                if (RawContent != null)
                {
                    await RawContent.CopyToExAsync(outputStream, CancellationToken.None);
                    return RawContent.Length > 0;
                }
                return false;
            }

            // Line endings other than Windows CRLF are kept only when serializing for signature
            // validation and the original ending type is known.
            var streamWriter = new StreamWriter(outputStream)
            {
                NewLine = ((serializationOptions.HasFlag(SerializationOptions.SerializeForSignatureValidation)) && LineEndingType != LineEndingType.Original ? LineEndingType : LineEndingType.Windows).GetLineEnding()
            };
            if (Preamble != null)
            {
                await streamWriter.WriteLineAsync(Preamble);
            }

            await SerializeChildrenAsync(outputStream, serializationOptions, streamWriter);

            if (Epilogue != null)
            {
                await streamWriter.WriteAsync(Epilogue);
            }

            await streamWriter.FlushAsync();

            return true;
        }

        /// <summary>
        /// Copies data from this <see cref="MimePart"/> to the <paramref name="mimePart"/>.
        /// </summary>
        /// <param name="mimePart">The <see cref="MimePart"/> that this method will write its data to.</param>
        protected override void DeepClone(MimePart mimePart)
        {
            var multipart = (MultipartMimePartBase)mimePart;
            multipart.Preamble = Preamble;
            multipart.Epilogue = Epilogue;
            // The children are cloned too, so the copy shares no child parts with the original.
            multipart.Children = Children.DeepClone();

            multipart._IsMalformed = _IsMalformed;

            base.DeepClone(multipart);
        }

        /// <summary>
        /// Throws an exception if the mimepart is currently serialized.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when this method is called during serialization.</exception>
        protected void EnsureNotSerializing()
        {
            if (_IsSerializing > 0)
                throw new InvalidOperationException("Cannot add or remove a mimepart while serializing.");
        }
    }
}
