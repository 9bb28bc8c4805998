/*
 * Removes JavaScript and content matching SwfMagicBytes from a PDF, editing a copy written into
 * the output stream. DisarmPdfDocumentAsync copies the input to the output, opens the output with
 * SecureBlackbox and decrypts it if needed. It then scans DocumentCatalog objects and DocumentRoot
 * references in two passes, saving and reopening between them when the first pass removed
 * anything, and finally drops matching attached files. Each pass collects its matches first and
 * removes them afterwards. Matching is textual: object bytes are decoded as UTF-8 and tested with
 * the regular expressions below. After decryption, any element that still has a Crypt filter
 * aborts with ContentDisarmEncryptedPdfException.
 */
using SecureBlackbox.PDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.DocumentConversion
{
    internal static class PdfDisarm
    {
        /// <summary>
        /// Leading-byte signatures; content counts as a match when it starts with every byte of any
        /// one entry.
        /// </summary>
        private static readonly byte[][] SwfMagicBytes = { new byte[] { 0x43, 0x57, 0x53 }, new byte[] { 0x46, 0x57, 0x53 }, new byte[] { 0x5A, 0x57, 0x53 }, new byte[] { 0x46, 0x4C, 0x56, 0x01 } };

        /// <summary>
        /// Matches a dictionary holding /JS followed by a string in parentheses or angle brackets,
        /// with /S /JavaScript allowed before or after it; group 1 captures the script text between
        /// the delimiters.
        /// </summary>
        private static readonly Regex PdfActionJavaScriptObjPattern = new Regex("<<[^<]*(?:/S\\s*/JavaScript\\s*)?/JS\\s*[\\(<](|[^>]+)[\\)>](?:\\s*/S\\s*/JavaScript)?[^>]*>>", RegexOptions.Compiled);
        /// <summary>
        /// Script text made only of spaces and semicolons counts as empty, so such an action is
        /// left in place.
        /// </summary>
        private static readonly Regex PdfActionEmptyJavaScriptPattern = new Regex("^[ ;]+$", RegexOptions.Compiled);

        /// <summary>
        /// Matches "/Filter" followed by any run of spaces or '[' and then "/Crypt", as in "/Filter
        /// [/Crypt".
        /// </summary>
        private static readonly Regex FilterCryptPattern = new Regex("/Filter[\\[ ]*/Crypt", RegexOptions.Compiled);

        /// <summary>
        /// Initializes the library's PDF and PDF security units before the class is first used.
        /// </summary>
        static PdfDisarm()
        {
            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();
        }

        /// <summary>
        /// Returns Disarmed only when something was removed or changed; NotDisarmed means the
        /// output holds an unchanged copy that the caller does not send.
        /// </summary>
        public static async Task<DocumentConverterResult> DisarmPdfDocumentAsync(Stream input, Stream output, string licenseKey)
        {
            // An empty input returns before the license key is set and before anything is written
            // to the output.
            if (input.Length == 0)
            {
                return DocumentConverterResult.NotDisarmed;
            }

            // Sets the key for the whole library, so it must happen before the document is
            // created.
            SBUtils.__Global.SetLicenseKey(licenseKey);

            // The document is opened on the output stream, so edits are saved into the output and
            // the input stream is only read.
            await input.CopyToAsync(output);
            await output.FlushAsync();

            bool removedElements = false;

            using (SBPDF.TElPDFDocument pdf = new SBPDF.TElPDFDocument())
            {
                pdf.Open(output);

                // Decryption failures come back as ContentDisarmEncryptedPdfException, so an
                // encrypted file is never processed while still encrypted.
                if (pdf.Encrypted)
                {
                    DecryptPdfDocument(pdf);
                }

                var deleteList = new List<SBPDFCore.TElPDFObject>();

                // Removal is deferred to the loop below, because removing by index inside this
                // loop would shift later items and skip some of them.
                for (int i = 0; i < pdf.DocumentCatalog.Count; i++)
                {
                    var pdfObject = pdf.DocumentCatalog[i];

                    // After decryption nothing should still carry a Crypt filter; one that does
                    // stops the whole conversion.
                    if (pdf.Decrypted && IsCryptFilter(pdfObject.Data))
                    {
                        throw new ContentDisarmEncryptedPdfException("Document still contains encrypted element after decryption");
                    }

                    if (IsJavaScriptObject(pdfObject.Data))
                    {
                        deleteList.Add(pdfObject);
                    }
                }

                foreach (var pdfObject in deleteList)
                {
                    pdf.DocumentCatalog.Remove(pdfObject);
                }

                // Any catalog removal alone marks the document as disarmed.
                removedElements = deleteList.Any();

                deleteList.Clear();

                // For some reason the refs are not deleted when they are deleted from the generic PDF doucment object.
                // So just reload the whole document with our modications.
                if (removedElements)
                {
                    pdf.Close(true);
                    pdf.Open(output);
                }


                // Second pass over references; removals are again collected in deleteList, which
                // was emptied above for reuse.
                for (int i = 0; i < pdf.DocumentRoot.Count; i++)
                {
                    var pdfObject = (SBPDFCore.TElPDFRef)pdf.DocumentRoot[i];

                    // Applies the same post-decryption Crypt check to the reference and to each
                    // entry of an array it points to.
                    if (pdf.Decrypted && IsCryptFilter(pdfObject))
                    {
                        throw new ContentDisarmEncryptedPdfException("Document still contains encrypted element after decryption");
                    }

                    // javaScript means script entries were removed from the reference's array in
                    // place, so the reference is kept; annotations means the reference's own data
                    // is a script action, so the whole reference is dropped.
                    try
                    {
                        (bool javaScript, bool annotations) = IsJavaScriptObject(pdfObject);

                        if (annotations || IsFlashObject(pdfObject))
                        {
                            deleteList.Add(pdfObject);
                        }
                        else if (javaScript)
                        {
                            // The reference stays, but its array was edited, so the document still
                            // counts as changed.
                            removedElements = true;
                        }
                    }
                    catch (Exception)
                    {
                        // A reference that fails inspection, for example while its stream is
                        // decompressed, is removed rather than kept unchecked.
                        deleteList.Add(pdfObject);
                    }
                }

                foreach (var pdfObject in deleteList)
                {
                    pdf.DocumentRoot.Remove(pdfObject);
                }

                removedElements = removedElements || deleteList.Any();

                // OrderByDescending reads the whole lazy sequence before the first removal, and
                // removing from the highest index down keeps the remaining lower indexes valid.
                foreach (int fileIndex in FindAttachedFlashFileIndexes(pdf).OrderByDescending(x => x))
                {
                    pdf.RemoveAttachedFile(fileIndex);
                    removedElements = true;
                }

                // Passes removedElements, as the reload above passes true to keep its edits.
                pdf.Close(removedElements);

                await output.FlushAsync();
            }

            return removedElements ? DocumentConverterResult.Disarmed : DocumentConverterResult.NotDisarmed;
        }

        /// <summary>
        /// Wraps any library failure so callers only need to handle one exception type for
        /// encryption problems.
        /// </summary>
        private static void DecryptPdfDocument(SBPDF.TElPDFDocument pdf)
        {
            try
            {
                pdf.Decrypt();
            }
            catch (Exception exception)
            {
                throw new ContentDisarmEncryptedPdfException(exception);
            }
        }

        /// <summary>
        /// A null reference or a reference without an object counts as not filtered; for an array,
        /// each element's data is tested.
        /// </summary>
        private static bool IsCryptFilter(SBPDFCore.TElPDFRef pdfRef)
        {
            if (pdfRef?.Obj == null)
            {
                return false;
            }

            if (pdfRef.Obj.Obj is SBPDFCore.TElPDFArray pdfArray && IsCryptFilter(pdfArray))
            {
                return true;
            }

            return IsCryptFilter(pdfRef.Obj.Data);
        }

        internal static bool IsCryptFilter(SBPDFCore.TElPDFArray pdfArray)
        {
            for (int i = 0; i < pdfArray.Count; i++)
            {
                if (IsCryptFilter(pdfArray[i].Data))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null or empty data is never a match.
        /// </summary>
        private static bool IsCryptFilter(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }

            string value = Encoding.UTF8.GetString(data);

            return FilterCryptPattern.IsMatch(value);
        }

        /// <summary>
        /// Returns (javaScript, annotations); an array is cleaned in place and reported in the
        /// first value, and only non-array data can set the second.
        /// </summary>
        private static (bool, bool) IsJavaScriptObject(SBPDFCore.TElPDFRef pdfRef)
        {
            if (pdfRef?.Obj == null)
            {
                return (false, false);
            }

            if (pdfRef.Obj.Obj is SBPDFCore.TElPDFArray pdfArray && RemoveJavaScriptElements(pdfArray))
            {
                return (true, false);
            }

            return (false, IsJavaScriptObject(pdfRef.Obj.Data));
        }

        /// <summary>
        /// Changes the array it is given; returns true when at least one element was removed.
        /// </summary>
        private static bool RemoveJavaScriptElements(SBPDFCore.TElPDFArray pdfArray)
        {
            var deleteList = new List<SBPDFCore.TElPDFObject>();

            for (int i = 0; i < pdfArray.Count; i++)
            {
                var item = pdfArray[i];

                if (IsJavaScriptObject(item.Data))
                {
                    deleteList.Add(item);
                }
            }

            foreach (var pdfObject in deleteList)
            {
                pdfArray.Remove(pdfObject);
            }

            return deleteList.Any();
        }

        /// <summary>
        /// Bare "/JavaScript" or "/JS" names match in any letter case; anything else must match the
        /// action pattern with non-empty script text.
        /// </summary>
        private static bool IsJavaScriptObject(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }

            string value = Encoding.UTF8.GetString(data);

            if (string.Equals(value, "/JavaScript", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "/JS", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // For "<</S/JavaScript/JS(app.alert(1))>>" backtracking leaves group 1 as
            // "app.alert(1)", which is not blank, so the result is true.
            var match = PdfActionJavaScriptObjPattern.Match(value);

            if (!match.Success)
            {
                return false;
            }

            string actionJavaScript = match.Groups[1].Value;

            // Covers "/JS()", where group 1 takes the empty alternative.
            if (string.IsNullOrWhiteSpace(actionJavaScript))
            {
                return false;
            }

            return !PdfActionEmptyJavaScriptPattern.IsMatch(actionJavaScript);
        }

        /// <summary>
        /// Only stream objects are checked, by reading their decompressed bytes; any other object
        /// kind returns false.
        /// </summary>
        private static bool IsFlashObject(SBPDFCore.TElPDFRef pdfRef)
        {
            if (pdfRef?.Obj?.Obj == null)
            {
                return false;
            }

            if (pdfRef.Obj.Obj is SBPDFCore.TElPDFStream pdfStream)
            {
                using (Stream stream = pdfStream.GetDecompressedStream())
                {
                    return IsFlashContent(stream);
                }
            }

            return false;
        }

        /// <summary>
        /// Lazy iterator that yields the index of each attachment whose saved content starts with a
        /// signature.
        /// </summary>
        private static IEnumerable<int> FindAttachedFlashFileIndexes(SBPDF.TElPDFDocument pdf)
        {
            for (int fileIndex = 0; fileIndex < pdf.AttachedFileCount; fileIndex++)
            {
                bool isFlashContent;

                try
                {
                    var fileAttachment = pdf.GetAttachedFile(fileIndex);

                    using (var stream = new MemoryStream())
                    {
                        fileAttachment.Save(stream);
                        // Rewinds because Save leaves the position at the end, where the signature
                        // check would read nothing.
                        stream.Seek(0, SeekOrigin.Begin);

                        isFlashContent = IsFlashContent(stream);
                    }
                }
                catch (Exception)
                {
                    // An attachment that cannot be loaded or saved is reported as a match, so it
                    // gets removed.
                    isFlashContent = true;
                }

                if (isFlashContent)
                {
                    yield return fileIndex;
                }
            }
        }

        /// <summary>
        /// Reads at most as many bytes as the longest signature into a zero-filled buffer, then
        /// tests each signature against the start of it.
        /// </summary>
        private static bool IsFlashContent(Stream content)
        {
            int maxMagicBytesLength = SwfMagicBytes.Max(x => x.Length);
            var buffer = new byte[maxMagicBytesLength];

            content.Read(buffer, 0, buffer.Length);

            return SwfMagicBytes.Any(x => MagicBytesAre(x, buffer));
        }

        /// <summary>
        /// Compares only the first magicBytes.Length bytes of buffer, so shorter signatures match
        /// regardless of the bytes after them.
        /// </summary>
        private static bool MagicBytesAre(byte[] magicBytes, byte[] buffer)
        {
            if (buffer.Length < magicBytes.Length)
            {
                return false;
            }

            for (int i = 0; i < magicBytes.Length; i++)
            {
                if (magicBytes[i] != buffer[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
