/*
 * Produces disarmed copies of mail attachments according to a ContentFilterAction. Word and Excel
 * files go through the Word-to-PDF and Excel-to-PDF converters, and PDFs through the PDF
 * converter. DisarmAttachmentAsync first tries the attachment itself through
 * TryDisarmAttachmentAsync, which picks a converter from GetOriginalDocumentType. If nothing was
 * disarmed and the type is gzip or zip, it unpacks the content and calls itself on each inner
 * file, so archives nested inside archives are walked too. The CanBeDisarmed overloads walk the
 * same structure without converting anything and return the file names that would qualify. Each
 * disarmed file is written to its own stream taken from the caller's output factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.RazorModels;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;
using ZipArchive = SharpCompress.Archives.Zip.ZipArchive;
using ZipArchiveEntry = SharpCompress.Archives.Zip.ZipArchiveEntry;

namespace Brarebex.EvdaDor.Security
{
    public static class ContentDisarm
    {
        /// <summary>
        /// Archives are opened with these options so entry names are decoded with code page 858
        /// instead of the reader's default encoding.
        /// </summary>
        private static readonly ReaderOptions DefaultReaderOptionsWithEncoding = new ReaderOptions
        {
            ArchiveEncoding = new ArchiveEncoding()
            {
                Default = System.Text.Encoding.GetEncoding(858)
            }
        };

        /// <summary>
        /// Disarms an attachment with a given mime type and a given action
        /// </summary>
        /// <param name="getFileContent"></param>
        /// <param name="mimeType"></param>
        /// <param name="originalFilename"></param>
        /// <param name="action"></param>
        /// <param name="outputFactory"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<DisarmedAttachment>> DisarmAttachmentAsync(
            [NotNull] Func<Task<Stream>> getFileContent,
            [NotNull] string mimeType,
            [NotNull] string originalFilename,
            [NotNull] ContentFilterAction action,
            [NotNull] Func<Stream> outputFactory,
            CancellationToken cancellationToken)
        {
            if (getFileContent == null) throw new ArgumentNullException(nameof(getFileContent));
            if (mimeType == null) throw new ArgumentNullException(nameof(mimeType));
            if (originalFilename == null) throw new ArgumentNullException(nameof(originalFilename));
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (outputFactory == null) throw new ArgumentNullException(nameof(outputFactory));

            List<DisarmedAttachment> result = new List<DisarmedAttachment>();

            // When the action enables no content disarm at all, the attachment is not even opened
            // and an empty list is returned.
            if (!action.IsContentDisarmEnabled())
            {
                return result;
            }

            // A new output stream is requested for every call, including each recursive call for
            // an archive entry. Every disarmed file therefore gets its own stream.
            Stream outputStream = outputFactory();
            OriginalDocumentType disarmResult = await TryDisarmAttachmentAsync(getFileContent, mimeType, originalFilename, action, outputStream, cancellationToken);

            // Undefined means either the type is not one the action converts or the converter did
            // not report Disarmed. Only in that case are the archive branches below considered.
            if (disarmResult != OriginalDocumentType.Undefined)
            {
                // Rewind memory stream for next consumer
                outputStream.Seek(0, SeekOrigin.Begin);
                // The result keeps the name and type of the file that went in, paired with the
                // converted content.
                result.Add(new DisarmedAttachment(originalFilename, disarmResult, outputStream));
                return result;
            }

            // Gzip and zip are tested by separate ifs on the declared mime type. Inner files are
            // typed by content detection instead, because their real type is only known after
            // decompression.
            if (MimeTypes.IsMimeType(mimeType, "application/gzip"))
            {
                Stream input = await getFileContent();
                using (Stream gzipStream = SeekableStream.Create(new GZipStream(input, CompressionMode.Decompress)))
                {
                    string gzipMimeType = MimeDetection.DetectMimeType(gzipStream);
                    string gzipFileName = originalFilename;

                    // The inner file is named after the outer one minus a ".gz" suffix, in any
                    // case. For example, "report.docx.gz" (14 characters) keeps its first 11,
                    // "report.docx". A name without the suffix is kept unchanged.
                    if (originalFilename.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                    {
                        gzipFileName = originalFilename.Substring(0, originalFilename.Length - 3);
                    }

                    // GZip stream may only rolled back once
                    gzipStream.Seek(0, SeekOrigin.Begin);
                    // The nested call is awaited inside the using, so the decompressed stream
                    // stays open while it is read. The returned attachments hold their own output
                    // streams and remain valid after it is disposed.
                    result.AddRange(await DisarmAttachmentAsync(() => Task.FromResult(gzipStream), gzipMimeType, gzipFileName, action, outputFactory, cancellationToken));
                }
            }

            if (MimeTypes.IsMimeType(mimeType, "application/zip"))
            {
                Stream input = await getFileContent();
                // Failures while opening or reading the archive are not caught here and reach the
                // caller, unlike in CanBeDisarmed.
                using (ZipArchive archive = ZipArchive.Open(input, DefaultReaderOptionsWithEncoding))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        using (Stream zipEntryStream = entry.OpenEntryStream())
                        using (Stream seekableStream = SeekableStream.Create(zipEntryStream))
                        {
                            string partMimeType = MimeDetection.DetectMimeType(seekableStream);

                            // Zip stream may only rolled back once
                            seekableStream.Seek(0, SeekOrigin.Begin);
                            // Only the last path segment of the entry key is used. For example,
                            // "docs/2/a.pdf" becomes "a.pdf", so different folders can yield equal
                            // names in the result.
                            result.AddRange(await DisarmAttachmentAsync(() => Task.FromResult(seekableStream), partMimeType, Path.GetFileName(entry.Key), action, outputFactory, cancellationToken));
                        }
                    }
                }
            }

            // Empty when nothing was disarmed and the content was neither gzip nor zip, or when no
            // inner file could be disarmed.
            return result;
        }

        /// <summary>
        /// Check if a mime part can be disarmed with a specified action
        /// </summary>
        /// <param name="mimePart">The mime part to check</param>
        /// <param name="action">The specified action</param>
        public static Task<ISet<string>> CanBeDisarmed(MimePart mimePart, ContentFilterAction action)
        {
            // Reads the media type and file name from the MIME part. The content is fetched only
            // if the type turns out to be an archive.
            return CanBeDisarmed(async () => await mimePart.GetContentAsStreamAsync(), ((IMimepartMetadata)mimePart).MediaType, mimePart.Filename, action);
        }

        /// <summary>
        /// Check if the mime part can be disarmed with a specified action
        /// </summary>
        /// <param name="getFileContent">Get the stream of the mime part</param>
        /// <param name="mimeType">Mime type of the mime part</param>
        /// <param name="fileName">The filename of the mime part</param>
        /// <param name="action">The specified action</param>
        private static async Task<ISet<string>> CanBeDisarmed(Func<Task<Stream>> getFileContent, string mimeType, string fileName, ContentFilterAction action)
        {
            // A set of file names, so two archive entries that reduce to the same name are
            // reported once.
            HashSet<string> result = new HashSet<string>();

            if (MimeTypes.IsMimeType(mimeType, "application/gzip"))
            {
                Stream input = await getFileContent();
                using (Stream gzipStream = SeekableStream.Create(new GZipStream(input, CompressionMode.Decompress)))
                {
                    string gzipMimeType = MimeDetection.DetectMimeType(gzipStream);
                    string gzipFileName = fileName;

                    if (fileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                    {
                        gzipFileName = fileName.Substring(0, fileName.Length - 3);
                    }

                    // GZip stream may only rolled back once
                    gzipStream.Seek(0, SeekOrigin.Begin);
                    result.AddRange(await CanBeDisarmed(() => Task.FromResult(gzipStream), gzipMimeType, gzipFileName, action));
                }
            }
            else if (MimeTypes.IsMimeType(mimeType, "application/zip"))
            {
                // Any failure while reading the zip is swallowed. Names collected before the
                // failure are kept, so a damaged archive yields a partial or empty set.
                try
                {
                    Stream input = await getFileContent();
                    using (ZipArchive archive = ZipArchive.Open(input, DefaultReaderOptionsWithEncoding))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            using (Stream zipEntryStream = entry.OpenEntryStream())
                            using (Stream seekableStream = SeekableStream.Create(zipEntryStream))
                            {
                                string partMimeType = MimeDetection.DetectMimeType(seekableStream);

                                // Zip stream may only rolled back once
                                seekableStream.Seek(0, SeekOrigin.Begin);
                                result.AddRange(await CanBeDisarmed(() => Task.FromResult(seekableStream), partMimeType, Path.GetFileName(entry.Key), action));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored 
                }
            }
            else if (CanBeDisarmed(mimeType, fileName, action))
            {
                // Non-archive files are reported by name only; their content is never read here.
                result.Add(fileName);
            }

            return result;
        }

        /// <summary>
        /// Check if the given mime type with the specified action can be disarmed.
        /// </summary>
        /// <param name="mimeType"></param>
        /// <param name="fileName"></param>
        /// <param name="action"></param>
        private static bool CanBeDisarmed(string mimeType, string fileName, ContentFilterAction action)
        {
            // Decides from the declared mime type and file name alone, using the same flags and
            // the same type mapping as TryDisarmAttachmentAsync.
            OriginalDocumentType originalDocType = GetOriginalDocumentType(mimeType, fileName);

            if (action.ConvertExcelDocumentToPdf && originalDocType == OriginalDocumentType.ExcelSpreadsheet)
            {
                return true;
            }

            if (action.ConvertWordDocumentToPdf && originalDocType == OriginalDocumentType.WordDocument)
            {
                return true;
            }

            if (action.RemoveActiveContentFromPdf && originalDocType == OriginalDocumentType.PdfDocument)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a given mime type to the selected action
        /// </summary>
        /// <param name="getFileContent"></param>
        /// <param name="mimeType"></param>
        /// <param name="originalFilename"></param>
        /// <param name="action"></param>
        /// <param name="output"></param>
        /// <param name="cancellationToken"></param>
        private static async Task<OriginalDocumentType> TryDisarmAttachmentAsync([NotNull] Func<Task<Stream>> getFileContent, [NotNull] string mimeType, [NotNull] string originalFilename, [NotNull] ContentFilterAction action, Stream output, CancellationToken cancellationToken)
        {
            if (getFileContent == null) throw new ArgumentNullException(nameof(getFileContent));
            if (mimeType == null) throw new ArgumentNullException(nameof(mimeType));
            if (originalFilename == null) throw new ArgumentNullException(nameof(originalFilename));
            if (action == null) throw new ArgumentNullException(nameof(action));

            // A file maps to at most one type, so at most one of the three blocks below runs its
            // converter.
            OriginalDocumentType originalDocType = GetOriginalDocumentType(mimeType, originalFilename);

            if (action.ConvertWordDocumentToPdf && originalDocType == OriginalDocumentType.WordDocument)
            {
                // The input stream is disposed after conversion, whether or not the converter
                // reports Disarmed.
                using (Stream input = await getFileContent())
                {
                    DocumentConverter.WordToPdfDocumentConverter converter = new DocumentConverter.WordToPdfDocumentConverter();

                    // Any converter result other than Disarmed falls through. The later type
                    // checks cannot match, so the method ends with Undefined.
                    if (await converter.ConvertAsync(input, output, cancellationToken) == DocumentConverter.DocumentConverterResult.Disarmed)
                    {
                        return OriginalDocumentType.WordDocument;
                    }
                }
            }

            if (action.ConvertExcelDocumentToPdf && originalDocType == OriginalDocumentType.ExcelSpreadsheet)
            {
                using (Stream input = await getFileContent())
                {
                    DocumentConverter.ExcelToPdfDocumentConverter converter = new DocumentConverter.ExcelToPdfDocumentConverter();

                    if (await converter.ConvertAsync(input, output, cancellationToken) == DocumentConverter.DocumentConverterResult.Disarmed)
                    {
                        return OriginalDocumentType.ExcelSpreadsheet;
                    }
                }
            }

            if (action.RemoveActiveContentFromPdf && originalDocType == OriginalDocumentType.PdfDocument)
            {
                using (Stream input = await getFileContent())
                {
                    DocumentConverter.PdfDocumentConverter converter = new DocumentConverter.PdfDocumentConverter();

                    if (await converter.ConvertAsync(input, output, cancellationToken) == DocumentConverter.DocumentConverterResult.Disarmed)
                    {
                        return OriginalDocumentType.PdfDocument;
                    }
                }
            }

            return OriginalDocumentType.Undefined;
        }

        /// <summary>
        /// Converts a given mime type and filename to a different representation
        /// </summary>
        private static OriginalDocumentType GetOriginalDocumentType(string mimeType, string fileName)
        {
            // The order matters: a file recognised as both Excel and Word is treated as Excel. PDF
            // is recognised from the mime type alone, without the file name.
            if (OfficeDocument.IsExcelSpreadSheet(mimeType, fileName))
            {
                return OriginalDocumentType.ExcelSpreadsheet;
            }

            if (OfficeDocument.IsWordDocument(mimeType, fileName))
            {
                return OriginalDocumentType.WordDocument;
            }

            if (PdfDocument.IsPdfDocument(mimeType))
            {
                return OriginalDocumentType.PdfDocument;
            }

            return OriginalDocumentType.Undefined;
        }
    }

    /// <summary>
    /// Exception type that carries only a message.
    /// </summary>
    class ContentDisarmException : Exception
    {
        public ContentDisarmException(string message) : base(message)
        {
        }
    }
}
