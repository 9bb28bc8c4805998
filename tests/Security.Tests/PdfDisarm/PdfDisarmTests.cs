/*
 * Tests that disarming a PDF strips active content, reports whether anything was removed, and
 * refuses an encrypted file. CreatePdf builds the input in memory with PdfSharp. It can add a
 * JavaScript open action, a document-level script in the /JavaScript name tree and an embedded
 * file whose content begins with "FWS", and it can encrypt the document. The first test checks the
 * output both as raw text and by reopening it; the others check the result value and the thrown
 * exception.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Brarebex.EvdaDor.DocumentConversion;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Security.Tests.PdfDisarm
{
	public class PdfDisarmTests
	{
		/// <summary>
		/// The tests search the output for "FWS", the start of this content, to see whether the
		/// embedded file survived.
		/// </summary>
		private static readonly byte[] FlashContent = Encoding.ASCII.GetBytes("FWS\u0009 a flash movie");

		/// <summary>
		/// A one-page PDF; with active content it also has a JavaScript open action in the catalog, a document-level
		/// script in the /JavaScript name tree and an embedded Flash file.
		/// </summary>
		private static MemoryStream CreatePdf(bool activeContent, string userPassword = null)
		{
			var document = new PdfDocument();
			document.AddPage();
			if (activeContent)
			{
				// The open action sits directly in the catalog, so the disarmer has to remove that
				// catalog entry itself.
				var catalog = document.Internals.Catalog;
				catalog.Elements["/OpenAction"] = JavaScriptAction(document, "app.alert('opened')");

				var script = JavaScriptAction(document, "app.launchURL('http://example.com')");
				// Registered as an indirect object so that the name tree can point at it through
				// script.Reference.
				document.Internals.AddObject(script);

				var file = new PdfDictionary(document);
				file.Elements["/Type"] = new PdfName("/EmbeddedFile");
				file.CreateStream(FlashContent);
				// The file stream and its specification are indirect objects, linked through /EF
				// and /F, so the /EmbeddedFiles name tree can reference the specification.
				document.Internals.AddObject(file);
				var files = new PdfDictionary(document);
				files.Elements["/F"] = file.Reference;
				var fileSpecification = new PdfDictionary(document);
				fileSpecification.Elements["/Type"] = new PdfName("/Filespec");
				fileSpecification.Elements["/F"] = new PdfString("movie.swf");
				fileSpecification.Elements["/EF"] = files;
				document.Internals.AddObject(fileSpecification);

				var names = new PdfDictionary(document);
				names.Elements["/JavaScript"] = NameTree(document, "greeting", script.Reference);
				names.Elements["/EmbeddedFiles"] = NameTree(document, "movie.swf", fileSpecification.Reference);
				catalog.Elements["/Names"] = names;
			}
			if (userPassword != null)
			{
				// With a user password set, the document is written encrypted; the owner password
				// differs from it.
				document.SecuritySettings.UserPassword = userPassword;
				document.SecuritySettings.OwnerPassword = "owner " + userPassword;
			}

			var stream = new MemoryStream();
			// false leaves the stream open, and rewinding lets the disarmer read it from the
			// start.
			document.Save(stream, false);
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		private static PdfDictionary JavaScriptAction(PdfDocument document, string script)
		{
			var action = new PdfDictionary(document);
			action.Elements["/S"] = new PdfName("/JavaScript");
			action.Elements["/JS"] = new PdfString(script);
			return action;
		}

		/// <summary>
		/// A one-entry name tree: a flat /Names array holding the name followed by its value.
		/// </summary>
		private static PdfDictionary NameTree(PdfDocument document, string name, PdfItem value)
		{
			var names = new PdfArray(document);
			names.Elements.Add(new PdfString(name));
			names.Elements.Add(value);
			var tree = new PdfDictionary(document);
			tree.Elements["/Names"] = names;
			return tree;
		}

		[Fact]
		public async Task RemovesJavaScriptAndEmbeddedFlash()
		{
			var output = new MemoryStream();

			DocumentConverterResult result = await Brarebex.EvdaDor.DocumentConversion.PdfDisarm.DisarmPdfDocumentAsync(CreatePdf(true), output, string.Empty);

			Assert.Equal(DocumentConverterResult.Disarmed, result);
			// ISO-8859-1 maps every byte to exactly one character, so the binary PDF can be
			// searched as text.
			string text = Encoding.GetEncoding("ISO-8859-1").GetString(output.ToArray());
			Assert.DoesNotContain("/JS", text);
			Assert.DoesNotContain("app.", text);
			Assert.DoesNotContain("FWS", text);
			output.Seek(0, SeekOrigin.Begin);
			PdfDocument disarmed = PdfReader.Open(output, PdfDocumentOpenMode.Import);
			Assert.Equal(1, disarmed.PageCount);
			Assert.Null(disarmed.Internals.Catalog.Elements["/OpenAction"]);
			PdfDictionary names = disarmed.Internals.Catalog.Elements.GetDictionary("/Names");
			// The "greeting" name may remain, but no entry may still reference a script object.
			Assert.DoesNotContain(names.Elements.GetDictionary("/JavaScript").Elements.GetArray("/Names").Elements, e => e is PdfReference);
			// Every embedded file entry is gone, its name as well as its reference.
			Assert.Empty(names.Elements.GetDictionary("/EmbeddedFiles").Elements.GetArray("/Names").Elements);
		}

		[Fact]
		public async Task LeavesAPlainPdfAsItIs()
		{
			var output = new MemoryStream();

			DocumentConverterResult result = await Brarebex.EvdaDor.DocumentConversion.PdfDisarm.DisarmPdfDocumentAsync(CreatePdf(false), output, string.Empty);

			// A PDF with nothing to remove is reported as NotDisarmed.
			Assert.Equal(DocumentConverterResult.NotDisarmed, result);
		}

		[Fact]
		public async Task RefusesAnEncryptedPdfItCannotDecrypt()
		{
			// The disarmer cannot open the encrypted file with the password argument it is given,
			// and it wraps the reader's PdfReaderException in ContentDisarmEncryptedPdfException.
			var exception = await Assert.ThrowsAsync<ContentDisarmEncryptedPdfException>(() => Brarebex.EvdaDor.DocumentConversion.PdfDisarm.DisarmPdfDocumentAsync(CreatePdf(true, "secret"), new MemoryStream(), string.Empty));

			Assert.IsType<PdfReaderException>(exception.InnerException);
		}
	}
}
