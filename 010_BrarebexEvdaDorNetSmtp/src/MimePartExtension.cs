using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.IO;
using InfiniTec.Net;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.Text;

using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Contains extension methods for mime parts.
    /// </summary>
    public static class MimePartExtension
    {
        /// <summary>
        /// Archive entry names are decoded with code page 858 when the archive does not mark them
        /// as UTF-8, so non-ASCII names in older ZIP files come out as readable file names.
        /// </summary>
        private static readonly ReaderOptions DefaultReaderOptionsWithEncoding = new ReaderOptions
        {
            ArchiveEncoding = new ArchiveEncoding
            {
                Default = Encoding.GetEncoding(858)
            }
        };

        /// <summary>
        /// Gets all mime parts below the specified mime part.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="shouldProcessChildren">Predicate to exclude children from being processed.</param>
        public static IEnumerable<MimePart> GetAllMimeParts(this MimePart mimePart,
            [CanBeNull] Func<MimePart, bool> shouldProcessChildren = null)
        {
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }

            // Leaf parts have no children, so the walk yields nothing for them and never yields
            // the starting part itself.
            if (mimePart is IMimePartWithChildren mimePartWithChildren)
            {
                // A predicate that returns false prunes this part's whole subtree, while a null
                // predicate walks everything.
                if (shouldProcessChildren?.Invoke(mimePart) == false)
                {
                    yield break;
                }
                // The children are materialized first, so the list is a snapshot taken before the
                // nested recursion runs.
                foreach (var child in mimePartWithChildren.GetChildren().Execute())
                {
                    // Pre-order: each child is yielded before its own descendants.
                    yield return child;
                    foreach (var childChild in child.GetAllMimeParts(shouldProcessChildren))
                    {
                        yield return childChild;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all mime parts with parents below the specified mime part.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="childModifier">An optional function to modify children before they are returned.</param>
        public static IEnumerable<ParentChildMimePart> GetAllMimePartsWithParents(this MimePart mimePart,
            Func<MimePart, MimePart> childModifier = null)
        {
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }
            // By default an encrypted or signed container is reported as its payload part instead
            // of the container, so lookups by Id match the inner content.
            childModifier ??= child =>
            {
                return child switch
                {
                    MultipartEncryptedMimePart multipartEncryptedMimePart => multipartEncryptedMimePart.EncryptedContent,
                    MultipartSignedMimePart multipartSignedMimePart => multipartSignedMimePart.Content,
                    _ => child
                }; ;
            };
            if (mimePart is IMimePartWithChildren mimePartWithChildren)
            {
                foreach (var child in mimePartWithChildren.GetChildren().Execute())
                {
                    // Only the reported child is replaced; the recursion below still walks the
                    // unmodified child.
                    var modifiedChild = childModifier(child);
                    yield return new ParentChildMimePart(modifiedChild, mimePart);
                    // Null is passed, so deeper levels use the default unwrapping rather than any
                    // custom modifier supplied by the caller.
                    foreach (var childChild in child.GetAllMimePartsWithParents(null))
                    {
                        yield return childChild;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to find a clone of the mime part by the other mime part within the context of the current one.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="other">The clone.</param>
        /// <returns>The parent/child part that was found within the context.</returns>
        public static ParentChildMimePart FindClone(this MimePart mimePart, MimePart other)
        {
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }

            if(!mimePart.TryFindClone(other, out var clone))
            {
                throw new ArgumentException("A clone of the specified mimepart was not found.");
            }

            return clone;
        }

        /// <summary>
        /// Tries to find a clone of the mime part by the other mime part within the context of the current one.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="other">The clone.</param>
        /// <param name="clone">The parent/child part that was found within the context.</param>
        /// <returns><see langword="true" /> if a clone was found.</returns>
        public static bool TryFindClone(this MimePart mimePart, MimePart other, out ParentChildMimePart clone, Func<MimePart, MimePart> childModifier = null)
        {
            // The descendants of mimePart are searched, not mimePart itself, and the first part with the same Id wins.
            // Parts are matched by Id, so a clone is found even though it is a different instance.
            clone = mimePart.GetAllMimePartsWithParents(childModifier).FirstOrDefault(m => m.Child.Id == other.Id);

            return clone != null;
        }

        /// <summary>
        /// Removes the specified mimepart. The mimepart may either contain or be contained in the parent mime part.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="partsToRemove">The mime parts to remove.</param>
        public static void RemoveMimeparts(this MimePart mimePart, IEnumerable<MimePart> partsToRemove)
        {
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }

            if (partsToRemove == null)
            {
                throw new ArgumentNullException(nameof(partsToRemove));
            }

            // The sequence is materialized once, because it is read again at every level of the
            // recursion below.
            partsToRemove = partsToRemove.Execute();

            if (mimePart is MultipartMimePart multipartMimePart)
            {
                // A hash set keeps each membership test constant time while RemoveAll scans the
                // children.
                var containsMimePart = new HashSet<MimePart>(partsToRemove);
                multipartMimePart.RemoveAll(containsMimePart.Contains);
            }

            // A TNEF part has no RemoveAll, so each requested part is removed one by one.
            if (mimePart is TnefMimePart tnefMimepart)
            {
                partsToRemove.Foreach(tnefMimepart.Remove);
            }

            if (mimePart is IMimePartWithChildren mimePartWithChildren)
            {
                // The recursion also reaches into the remaining children, so matching parts are
                // removed at any depth.
                foreach (var child in mimePartWithChildren.GetChildren())
                {
                    child.RemoveMimeparts(partsToRemove);
                }
            }
        }

        /// <summary>
        /// Replaces <paramref name="originalMimePart"/> with <paramref name="newMimePart"/>
        /// </summary>
        /// <param name="parentMimePart">The parent mime part.</param>
        /// <param name="originalMimePart">The original mime part.</param>
        /// <param name="newMimePart">The new mime part.</param>
        /// <param name="importHeaders">Set to <see langword="false"/> to skip the header import. The default is <see langword="true"/></param>
        /// <exception cref="System.ArgumentNullException">
        /// parentMimePart
        /// or
        /// originalMimePart
        /// or
        /// newMimePart
        /// </exception>
        public static void ReplaceContent([NotNull] this MimePart parentMimePart,
            [NotNull] MimePart originalMimePart,
            [NotNull] MimePart newMimePart,
            bool importHeaders = true)
        {
            if (parentMimePart == null)
            {
                throw new ArgumentNullException(nameof(parentMimePart));
            }
            if (originalMimePart == null)
            {
                throw new ArgumentNullException(nameof(originalMimePart));
            }
            if (newMimePart == null)
            {
                throw new ArgumentNullException(nameof(newMimePart));
            }
            if (importHeaders)
            {
                // Content-Type and Content-Disposition already set on the new part win over the
                // original's; its other headers are copied across.
                newMimePart.Headers.Import(originalMimePart.Headers, ContentTypeAndDispositionImportBehavior.KeepExisting);

                // fix missing (legacy) header
                if (newMimePart is MultipartMimePart)
                {
                    // This runs only for multipart replacements.
                    newMimePart.Headers.Add("MIME-Version", "1.0", DuplicateHeaderOption.DoNotAdd);
                }
            }

            switch (parentMimePart)
            {
                // For a mail or a nested message the whole body is swapped, so originalMimePart
                // serves only as the header source.
                case Mail mail:
                    mail.Content = newMimePart;
                    break;
                case MultipartMimePartBase multipartMimePartBase:
                    multipartMimePartBase.Replace(originalMimePart, newMimePart);
                    break;
                case TnefMimePart tnefMimePart:
                    tnefMimePart.Replace(originalMimePart, newMimePart);
                    break;
                case NestedMessageMimePart nestedMessageMimePart:
                    nestedMessageMimePart.Mail.Content = newMimePart;
                    break;
                default:
                    throw new NotSupportedException($"Mime part '{parentMimePart.GetType().Name}' is not supported");
            }
        }

        /// <summary>
        /// Extracts the headers from the mime part.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="removeFromSource">
        /// Remove the extracted headers from the mime part.
        /// <para/>
        /// This will not remove the TransferEncoding header as it is required for properly
        /// serializing the mime part!
        /// </param>
        /// <returns>Extracted headers</returns>
        public static SmtpHeaderCollection ExtractHeaders([NotNull] this MimePart mimePart,
            bool removeFromSource = false)
        {
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }

            var headers = new SmtpHeaderCollection();

            // ReplaceExisting means the copy takes the source's Content-Type and
            // Content-Disposition even if the new collection already had values.
            headers.Import(mimePart.Headers, ContentTypeAndDispositionImportBehavior.ReplaceExisting);

            // Headers for high entropy signing require a TransferEncoding header
            Func<string, bool> allowedHeaders = s => (s.Equals(WellKnownHeaders.ContentType.Name,
                                                           StringComparison.OrdinalIgnoreCase) ||
                                                       s.Equals(WellKnownHeaders.ContentDisposition.Name,
                                                           StringComparison.OrdinalIgnoreCase) ||
                                                       s.Equals(WellKnownHeaders.TransferEncoding.Name,
                                                           StringComparison.OrdinalIgnoreCase));

            // Only the three serialization headers stay on the source, so the part can still be
            // written out correctly.
            if (removeFromSource)
            {
                mimePart.Headers.RemoveAll(s => !allowedHeaders(s));
            }

            // Remove headers required for serialization from destination headers, they are in the unsigned part anyway.
            headers.RemoveAll(allowedHeaders);

            // The result holds every header except Content-Type, Content-Disposition and the
            // transfer encoding.
            return headers;
        }

        /// <summary>
        /// Calls <paramref name="func"/> for each Mimepart, recursively.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="parentMimePart">The parent mime part.</param>
        /// <param name="func">The function.</param>
        public static IEnumerable<T> ForEachMimePart<T>(this MimePart mimePart, MimePart parentMimePart, [InstantHandle] Func<MimePart, MimePart, IEnumerable<T>> func)
        {
            return ForEachMimePart(mimePart, parentMimePart, func, part => true);
        }

        /// <summary>
        /// Calls <paramref name="func"/> for each Mimepart, recursively.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="parentMimePart">The parent mime part.</param>
        /// <param name="func">The function.</param>
        /// <param name="processMimePartFilter">The process mime part filter.</param>
        public static IEnumerable<T> ForEachMimePart<T>(this MimePart mimePart, MimePart parentMimePart, [InstantHandle] Func<MimePart, MimePart, IEnumerable<T>> func, [InstantHandle] Func<MimePart, bool> processMimePartFilter)
        {
            // A filtered-out part yields nothing, and neither do its descendants.
            if (!processMimePartFilter(mimePart))
            {
                yield break;
            }

            // Only plain multiparts are descended into; other containers, such as encrypted or
            // TNEF parts, are passed to func as leaves.
            if (mimePart is MultipartMimePart multipartMimePart)
            {
                // The children are copied to an array, so func can add or remove siblings while
                // the loop runs without breaking it.
                foreach (var child in multipartMimePart.Children.ToArray())
                {
                    var results = ForEachMimePart(child, multipartMimePart, func, processMimePartFilter);
                    foreach (var r in results)
                    {
                        yield return r;
                    }
                }
            }
            else
            {
                var results = func(mimePart, parentMimePart);
                foreach (var r in results)
                {
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Gets the content of the mime part as stream.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <exception cref="System.NotSupportedException">The mime part of type {mimePart.GetType().FullName} is not supported.</exception>
        public static Task<ClonableStream> GetContentAsStreamAsync(this MimePart mimePart)
        {
            if (mimePart == null)
            {
                throw new ArgumentNullException(nameof(mimePart));
            }
            // A text part that wraps an original binary part returns that binary stream as it
            // stands, without decoding text.
            var binaryMimePart = mimePart as BinaryMimePart ?? (mimePart as TextMimePart)?.OriginalMimePart;
            var nestedMessageMimePart = mimePart as NestedMessageMimePart;
            var mail = mimePart as Mail;

            if (binaryMimePart != null)
            {
                return Task.FromResult(binaryMimePart.GetContentStream());
            }
            if (mimePart is TextMimePart textMimePart)
            {
                // Raw bytes are preferred when present; otherwise the text is re-encoded with the
                // part's own content encoding.
                if (textMimePart.TryGetUnprocessedBinaryContent(out var content))
                {
                    return Task.FromResult(content);
                }
                var encoding = textMimePart.ContentEncoding;
                var contentAsString = textMimePart.GetContentReader().ReadToEnd();
                var stream = new ClonableHybridMemoryStream(encoding.GetBytes(contentAsString));
                // The stream is rewound so callers read from the start.
                stream.Seek(0, SeekOrigin.Begin);
                return Task.FromResult((ClonableStream)stream);
            }
            if (nestedMessageMimePart != null)
            {
                return GetContentFromNestedMailAsync(nestedMessageMimePart);
            }
            if (mail != null)
            {
                return mail.Content.GetContentAsStreamAsync();
            }
            throw new NotSupportedException($"The mime part of type {mimePart.GetType().FullName} is not supported.");
        }

        private static async Task<ClonableStream> GetContentFromNestedMailAsync(NestedMessageMimePart nestedMail)
        {
            // The serialized mail's size is given as the starting capacity.
            var stream = new ClonableHybridMemoryStream(nestedMail.Mail.Size);

            await nestedMail.Mail.SerializeAsync(stream, SerializationOptions.None);
            // The stream is rewound after writing so the caller reads from the first byte.
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        /// <summary>
        /// Finds a <see cref="MimePart"/> by its <see cref="AttachmentIdSmtpHeader"/>.
        /// </summary>
        /// <param name="source">The source <see cref="MimePart"/>.</param>
        /// <param name="attachmentId">The id of the attachment.</param>
        public static MimePart FindMimePartByAttachmentId(this MimePart source, Guid attachmentId)
        {
            // The source itself is checked first, because GetAllMimeParts yields only descendants.
            if (source.HasAttachmentId(attachmentId))
            {
                return source;
            }
            return source.GetAllMimeParts().FirstOrDefault(x => x.HasAttachmentId(attachmentId));
        }

        internal static bool HasAttachmentId(this MimePart mimePart, Guid id)
        {
            return mimePart.Headers.AttachmentId == id;
        }

        /// <summary>
        /// Enables high entropy mode for the <see cref="TextMimePart"/> or all <see cref="TextMimePart"/>
        /// within the mime parts except those in <see cref="MultipartSignedMimePart"/>.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        public static void EnableHighEntropy(this MimePart mimePart)
        {
            if (mimePart is TextMimePart textMimePart)
            {
                textMimePart.EnableHighEntropyOnSerialization();
                return;
            }

            // Text inside signed containers is skipped, because re-encoding it would change the
            // signed bytes.
            var textMimeParts = mimePart
                .GetAllMimeParts(e => !(e is MultipartSignedMimePart))
                .OfType<TextMimePart>();

            foreach(var textMimePartInner in textMimeParts)
            {
                textMimePartInner.EnableHighEntropyOnSerialization();
            }
        }

        /// <summary>
        /// Determines whether the mimepart is the primary mime part of the specified type.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <param name="type">The type.</param>
        /// <returns>
        /// <c>true</c> if the mimepart is the primary mime part of the specified type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBodyMimePart(this MimePart mimePart, TextType type)
        {
            return (mimePart is TextMimePart && !mimePart.IsAttachment) && mimePart.Headers.ContentType.IsOfMediaType(type == TextType.Html ? "text/html" : "text/plain");
        }

        public static bool TryDetectContentEncoding(this MimePart mimePart, Stream stream, out Encoding detectedEncoding)
        {
            // Streams shorter than 100 bytes are not tried; the result is then false with a null
            // encoding.
            if (stream.Length < 100)
            {
                detectedEncoding = null;
                return false;
            }

            var encoding = mimePart.Headers.ContentType.ContentEncoding;
            // Detection runs only when the declared charset is ASCII; any other declared charset
            // is returned as it is.
            if (Equals(encoding, Encoding.ASCII))
            {
                // The read position is restored, because detection consumes the stream.
                var initialPosition = stream.Position;
                encoding = stream.DetectEncodings(singleByteEncodingsOnly: true)
                    .FirstOrDefault();
                stream.Seek(initialPosition, SeekOrigin.Begin);

                // A multibyte guess is rejected when the global setting disables double-byte
                // detection.
                if (encoding == null || (!encoding.IsSingleByte && MimePart.DisableDoubleByteCharacterSetsInEncodingDetection))
                {
                    detectedEncoding = null;
                    return false;
                }
            }

            detectedEncoding = encoding;
            return detectedEncoding != null;
        }

        /// <summary>
        /// Gets the SMTP content filter action for an <see cref="IBinaryReadable"/> asynchronously.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <param name="trace">The trace.</param>
        /// <param name="isSentToLocalDomains">if set to <c>true</c> [is sent to local domains].</param>
        /// <param name="filterSet">The filter set.</param>
        /// <param name="mailIsTrusted">if set to <c>true</c> [mail is trusted].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public static Task<SmtpContentFilterAction> GetSmtpContentFilterActionAsync(
            this IBinaryReadable attachment,
            Trace trace,
            bool isSentToLocalDomains,
            IContentFilterSet filterSet,
            bool? mailIsTrusted,
            bool isAttachmentPasswordRequired,
            CancellationToken cancellationToken)
        {
            return GetSmtpContentFilterActionAsync(attachment,
                                                   trace,
                                                   () => Task.FromResult(attachment.GetContentStream()),
                                                   isSentToLocalDomains,
                                                   filterSet,
                                                   mailIsTrusted,
                                                   isAttachmentPasswordRequired,
                                                   cancellationToken);
        }

        private static async Task<SmtpContentFilterAction> GetSmtpContentFilterActionAsync(
            IMimepartMetadata mimePart,
            Trace trace,
            Func<Task<ClonableStream>> content,
            bool isSentToLocalDomains,
            IContentFilterSet filterSet,
            bool? mailIsTrusted,
            bool isAttachmentPasswordRequired,
            CancellationToken cancellationToken)
        {
            using (var filterActionOperation = trace.StartOperation(
                   "Retrieving content filter action for '{0}'",
                   mimePart.Filename))
            {
                // A GZIP file is decompressed as a single stream and its inner content is
                // filtered; ZIP is handled as an archive of entries below.
                if (MimeTypes.IsMimeType(mimePart.MediaType, "application/gzip"))
                {
                    trace.Verbose("File is GZIP archive");

                    SmtpContentFilterAction filterActionResult;
                    try
                    {
                        // Both opening the stream and filtering run inside the try, so a bad
                        // header or a fault in the filter both count as corrupted.
                        using (var stream = new GZipStream(await content(),
                                                           CompressionMode.Decompress))
                        {
                            filterActionResult = filterSet.GetSmtpContentFilterAction(mimePart.Filename,
                                                                                      mimePart.Size,
                                                                                      stream,
                                                                                      mailIsTrusted ?? false,
                                                                                      isSentToLocalDomains);
                        }

                    }
                    catch (Exception ex)
                    {
                        trace.ExceptionAsVerbose(ex, $"GZIP archive '{mimePart.Filename}' is corrupted");
                        // A damaged archive is filtered as the pseudo-type
                        // application/unprocessable+archive, so the rule set decides what happens
                        // to it.
                        filterActionResult = GetUnprocessableArchiveAction(mimePart, filterSet, mailIsTrusted, isSentToLocalDomains);
                    }

                    // The password flag is applied to the fallback action as well, not only to a
                    // successful result.
                    SetAttachmentPasswordRequiredIfNecessary(filterActionResult, isAttachmentPasswordRequired);
                    trace.Verbose("Content filter action for file '{0}', mime type '{1}', size '{2}' byte is '{3}'", mimePart.Filename, mimePart.MediaType, mimePart.Size, filterActionResult);

                    return filterActionResult;
                }

                if (MimeTypes.IsMimeType(mimePart.MediaType, "application/zip"))
                {
                    trace.Verbose("File is ZIP archive");

                    using (var contentStream = content())
                    {
                        SmtpContentFilterAction filterActionResult;
                        try
                        {
                            using (var archive = SharpCompress.Archives.Zip.ZipArchive.Open(await contentStream,
                                                                 DefaultReaderOptionsWithEncoding))
                            {
                                filterActionResult = filterSet.GetSmtpContentFilterAction(mimePart.Filename,
                                                                                          mimePart.Size,
                                                                                          archive,
                                                                                          mailIsTrusted ?? false,
                                                                                          isSentToLocalDomains,
                                                                                          cancellationToken);
                            }
                        }
                        catch (Exception ex)
                        {
                            trace.ExceptionAsVerbose(ex, $"ZIP archive '{mimePart.Filename}' is corrupted");
                            filterActionResult = GetUnprocessableArchiveAction(mimePart, filterSet, mailIsTrusted, isSentToLocalDomains);
                        }

                        SetAttachmentPasswordRequiredIfNecessary(filterActionResult, isAttachmentPasswordRequired);
                        trace.Verbose("Content filter action for file '{0}', mime type '{1}', size '{2}' byte is '{3}'", mimePart.Filename, mimePart.MediaType, mimePart.Size, filterActionResult);

                        return filterActionResult;
                    }
                }

                // Files that are not archives are judged by name, size and media type only; their
                // content is not read.
                return GetActionForFile(trace,
                                        mimePart.Filename,
                                        mimePart.Size,
                                        mimePart.MediaType,
                                        isSentToLocalDomains,
                                        filterSet,
                                        mailIsTrusted,
                                        isAttachmentPasswordRequired);
            }
        }

        private static SmtpContentFilterAction GetActionForFile(Trace trace,
                                                                string fileName,
                                                                long fileSize,
                                                                string mimeType,
                                                                bool isSentToLocalDomains,
                                                                IContentFilterSet filterSet,
                                                                bool? mailIsTrusted,
                                                                bool isAttachmentPasswordRequired,
                                                                bool isFileInArchive = false)
        {
            var result = filterSet.GetSmtpContentFilterAction(fileName,
                                                               s => MimeTypes.IsMimeType(s, mimeType),
                                                               mailIsTrusted ?? false,
                                                               isSentToLocalDomains,
                                                               fileSize,
                                                               isFileInArchive);

            SetAttachmentPasswordRequiredIfNecessary(result, isAttachmentPasswordRequired);
            trace.Verbose("Content filter action for file '{0}', mime type '{1}', size '{2}' byte is '{3}'", fileName, mimeType, fileSize, result);

            return result;
        }
        private static void SetAttachmentPasswordRequiredIfNecessary(SmtpContentFilterAction action, bool isAttachmentPasswordRequired)
        {
            // Only an Allow action gets the password requirement; a block or other action is left
            // as it is.
            if (isAttachmentPasswordRequired && action.ActionType == SmtpContentFilterActionType.Allow)
            {
                action.IsAttachmentPasswordRequired = true;
            }

            // This also covers actions that already carried the flag before this call.
            if (action.IsAttachmentPasswordRequired == true)
            {
                action.KeepAttachmentOnWebPortal = true;
            }
        }

        private static SmtpContentFilterAction GetUnprocessableArchiveAction(IMimepartMetadata mimePart, IContentFilterSet filterSet, bool? mailIsTrusted, bool isSentToLocalDomains)
        {
            // The arguments are in the opposite order to GetActionForFile, with the fixed type
            // first and the candidate second.
            return filterSet.GetSmtpContentFilterAction(mimePart.Filename,
                                                        s => MimeTypes.IsMimeType("application/unprocessable+archive", s),
                                                        mailIsTrusted ?? false,
                                                        isSentToLocalDomains,
                                                        mimePart.Size,
                                                        false);
        }

        /// <summary>
        /// Determines whether this instance is a content filter candidate.
        /// </summary>
        /// <param name="mimePart">The mime part.</param>
        /// <returns>
        /// <c>true</c> if this instance is a content filter candidate; otherwise, <c>false</c> .
        /// </returns>
        public static bool IsContentFilterCandidate(this MimePart mimePart)
        {
            // Containers are never filtered themselves; their children are.
            if (mimePart is MultipartMimePartBase or CmsMimePart)
            {
                return false;
            }
            if (mimePart is TextMimePart textMimePart)
            {
                // A non-attachment text part is message body and is not filtered.
                if (!textMimePart.IsAttachment)
                {
                    return false;
                }
                // A large text attachment is not treated as a candidate here.
                if (WebPortalFile.IsLargeFile(textMimePart.Filename, textMimePart.ContentSize, ()=> textMimePart.GetContentReader()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the level of children of a <see cref="MimePart"/>.
        /// </summary>
        /// <param name="mimePart">The MimePart</param>
        public static int GetLevelOfChildren(this MimePart mimePart)
        {
            // Leaves and empty containers both count as level 0; a container whose children are
            // all leaves counts as 1.
            if (mimePart is not IMimePartWithChildren parents)
            {
                return 0;
            }
            var children = parents.GetChildren().MaterializeIfRequired();
            if (!children.Any())
            {
                return 0;
            }
            var childrenWithChildren = children.Where(x => x is IMimePartWithChildren).MaterializeIfRequired();
            if (!childrenWithChildren.Any())
            {
                return 1;
            }
            // For example, a multipart holding a multipart with leaf children gives 1 + 1 = 2.
            return childrenWithChildren.Select(GetLevelOfChildren).Max() + 1;
        }
    }
}
