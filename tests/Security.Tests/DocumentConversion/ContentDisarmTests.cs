/*
 * Runs ContentDisarm.DisarmAttachmentAsync end to end on PDFs, zip archives and Office files built
 * in memory. Disarm wraps the bytes in stream factories and always passes DisarmAll, which
 * switches on every conversion. MakePdf builds a one-page PDF with PdfSharp and lets a test change
 * it first. AddOpenActionScript adds a script run when the document opens. MakeZip packs text
 * entries. Each test inspects the returned disarmed attachments: how many there are, their
 * original type and name, and whether the active parts survive in the output bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.DocumentConversion;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Security;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Security.Tests.DocumentConversion
{
    /// <summary>
    /// ContentDisarm as the content filter calls it: each document goes through DocumentConverter
    /// to the converter program (001) started as a child process, over a named pipe.
    /// </summary>
    public class ContentDisarmTests
    {
        /// <summary>
        /// All three switches are on, so every kind of document these tests send is handled by the
        /// converter.
        /// </summary>
        private static readonly ContentFilterAction DisarmAll = new SmtpContentFilterAction
        {
            ConvertWordDocumentToPdf = true,
            ConvertExcelDocumentToPdf = true,
            RemoveActiveContentFromPdf = true
        };

        private static Task<IEnumerable<DisarmedAttachment>> Disarm(byte[] content, string mimeType, string fileName)
        {
            // The input factory makes a new MemoryStream over the same bytes on every call. The
            // output factory makes a new empty MemoryStream for each result, which lets tests cast
            // Content back to MemoryStream.
            return ContentDisarm.DisarmAttachmentAsync(() => Task.FromResult<Stream>(new MemoryStream(content)), mimeType, fileName, DisarmAll, () => new MemoryStream(), CancellationToken.None);
        }

        private static byte[] MakePdf(Action<PdfDocument> change)
        {
            var document = new PdfDocument();
            document.AddPage();
            change(document);
            var stream = new MemoryStream();
            // False keeps the stream open after saving, so ToArray can still read it.
            document.Save(stream, false);
            return stream.ToArray();
        }

        private static void AddOpenActionScript(PdfDocument document)
        {
            // A /JavaScript action under the catalog's /OpenAction entry makes the script run as
            // soon as a reader opens the document.
            var action = new PdfDictionary(document);
            action.Elements["/S"] = new PdfName("/JavaScript");
            action.Elements["/JS"] = new PdfString("app.alert('active');");
            document.Internals.Catalog.Elements["/OpenAction"] = action;
        }

        private static byte[] MakeZip(params (string Name, string Content)[] entries)
        {
            var stream = new MemoryStream();
            // The archive is told to leave the stream open. Disposing it writes the archive's
            // directory, so ToArray runs only after the using block.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, content) in entries)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(content);
                }
            }

            return stream.ToArray();
        }

        [Fact]
        public async Task PdfWithJavaScriptAndEmbeddedFlashFileComesBackWithoutThem()
        {
            var pdf = MakePdf(document =>
            {
                AddOpenActionScript(document);
                // The embedded file's bytes begin with "FWS". The test searches for that marker in
                // the output to show the attachment is gone.
                document.AddEmbeddedFile("movie.swf", new MemoryStream(Encoding.ASCII.GetBytes("FWS\u0009flash body")));
            });

            // Single also asserts that one PDF yields exactly one disarmed result.
            var result = (await Disarm(pdf, "application/pdf", "active.pdf")).Single();

            Assert.Equal(OriginalDocumentType.PdfDocument, result.OriginalDocumentType);
            // Opening in Import mode succeeds only if the output is a readable PDF; the page count
            // shows the page survived.
            var disarmed = PdfReader.Open(result.Content, PdfDocumentOpenMode.Import);
            Assert.Equal(1, disarmed.PageCount);
            // Searching the raw bytes shows that neither the script text nor the embedded file's
            // marker remains anywhere in the output.
            string text = Encoding.ASCII.GetString(((MemoryStream)result.Content).ToArray());
            Assert.DoesNotContain("app.alert", text);
            Assert.DoesNotContain("FWS", text);
        }

        [Fact]
        public async Task EveryActivePdfOfAZipComesBack()
        {
            // The same active PDF bytes are stored under two entry names.
            var pdf = MakePdf(AddOpenActionScript);
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var name in new[] { "first.pdf", "second.pdf" })
                {
                    using (var entry = zip.CreateEntry(name).Open())
                        entry.Write(pdf, 0, pdf.Length);
                }
            }

            var results = await Disarm(stream.ToArray(), "application/zip", "documents.zip");

            // Every active entry comes back, in archive order, under its original file name.
            Assert.Equal(new[] { "first.pdf", "second.pdf" }, results.Select(result => result.OriginalFileName));
        }

        [Fact]
        public async Task PlainPdfIsLeftUnchanged()
        {
            // A PDF with nothing active gives an empty result, so the caller keeps the original.
            Assert.Empty(await Disarm(MakePdf(document => { }), "application/pdf", "plain.pdf"));
        }

        [Fact]
        public async Task BrokenPdfGivesTheConvertersErrorText()
        {
            // The bytes carry a PDF header but no valid body. The converter fails, and its error
            // text is carried into ContentDisarmException.
            var exception = await Assert.ThrowsAsync<ContentDisarmException>(() => Disarm(Encoding.ASCII.GetBytes("%PDF-1.4\nnot a pdf at all"), "application/pdf", "broken.pdf"));

            Assert.Contains("Exception", exception.Message);
            Assert.Contains("PdfDisarm", exception.Message);
        }

        [Fact]
        public async Task PdfEncryptedWithAnUnknownPasswordIsRefused()
        {
            // Setting a user password makes PdfSharp encrypt the document on save, so it cannot be
            // read without that password.
            var pdf = MakePdf(document => document.SecuritySettings.UserPassword = "secret");

            var exception = await Assert.ThrowsAsync<ContentDisarmException>(() => Disarm(pdf, "application/pdf", "encrypted.pdf"));

            // The full name of ContentDisarmEncryptedPdfException appears in the message text of
            // the outer exception, so callers can tell this failure apart.
            Assert.Contains(typeof(ContentDisarmEncryptedPdfException).FullName, exception.Message);
        }

        [Theory]
        [InlineData("Word")]
        [InlineData("Excel")]
        public async Task OfficeDocumentComesBackAsPdf(string kind)
        {
            // Builds a minimal package and returns it as a tuple of bytes, MIME type and expected
            // OriginalDocumentType. The Word package holds a content types part and one paragraph.
            // The Excel package holds a workbook whose only sheet has A1 pointing to shared string
            // 0 ("Quarterly report") and B1 holding 42.
            var document = kind == "Word"
                ? (MakeZip(("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>"),
                        ("word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>Quarterly report</w:t></w:r></w:p></w:body></w:document>")),
                    "application/vnd.openxmlformats-officedocument.wordprocessingml.document", OriginalDocumentType.WordDocument)
                : (MakeZip(("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>"),
                        ("xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Report\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                        ("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
                        ("xl/sharedStrings.xml", "<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><si><t>Quarterly report</t></si></sst>"),
                        ("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData><row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\"><v>42</v></c></row></sheetData></worksheet>")),
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", OriginalDocumentType.ExcelSpreadsheet);

            // Both kinds use the same file name, so only the MIME type tells them apart in this
            // test.
            var result = (await Disarm(document.Item1, document.Item2, "report.x")).Single();

            Assert.Equal(document.Item3, result.OriginalDocumentType);
            var pages = PdfReader.Open(result.Content, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>();
            // Reads every content stream of every page uncompressed (UnfilteredValue) and joins
            // them, so the check sees the text actually drawn on the pages.
            var text = string.Concat(pages.SelectMany(page => Enumerable.Range(0, page.Contents.Elements.Count)
                .Select(index => Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(index).Stream.UnfilteredValue))));
            Assert.Contains("Quarterly report", text);
        }

        [Fact]
        public void ConverterStartedWithTheWrongNumberOfArgumentsReturnsInvalidArguments()
        {
            // Starts the assembly that holds Anchor as a program with the single argument "PDF".
            // CodeBase is a URI, so LocalPath turns it into a file path.
            var process = Process.Start(new ProcessStartInfo(new Uri(typeof(Anchor).Assembly.CodeBase).LocalPath, "PDF")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
            process.WaitForExit();

            // Exit code 1 is the converter's answer to a wrong number of arguments.
            Assert.Equal(1, process.ExitCode);
        }
    }
}
