/*
 * Tests the preface page that goes in front of a PDF converted from an Office document. The first
 * test mocks the template service so that the Razor template writes fixed HTML, and it captures
 * the model handed to the template. It then checks that the preface became one extra first page
 * showing the body text. The second test shows that without the preface option the input stream
 * itself comes back.
 */
using System.IO;
using System.Text;
using Brarebex.EvdaDor.DocumentConverter;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Text;
using Brarebex.Text;
using Moq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Security.Tests.PdfDisarm
{
	public class PdfPrefaceTests
	{
		private static MemoryStream CreatePdf(int pages)
		{
			var document = new PdfDocument();
			for (int i = 0; i < pages; i++)
				document.AddPage();
			var stream = new MemoryStream();
			document.Save(stream, false);
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		[Fact]
		public void PutsTheRenderedPrefaceTemplateBeforeTheConvertedPages()
		{
			OfficePdfPrefaceDocumentModel model = null;
			var template = new Mock<ITemplate>();
			// The HTML has a title and an escaped ampersand, to show that only body text is
			// rendered and that entities are decoded.
			template.Setup(t => t.Execute(It.IsAny<TextWriter>(), true)).Callback<TextWriter, bool>((w, _) => w.Write("<html><head><title>x</title></head><body><p>Converted from Word &amp; checked</p></body></html>"));
			var templateService = new Mock<ITemplateService>();
			templateService.SetupGet(s => s.TemplatePath).Returns("/templates/");
			// The callback keeps the model that the helper passes in, so the test can check what
			// the template was given.
			templateService.Setup(s => s.GetRazorTemplate("ConvertOfficeDocumentToPdfPreface", It.IsAny<OfficePdfPrefaceDocumentModel>()))
				.Callback<string, OfficePdfPrefaceDocumentModel>((_, m) => model = m)
				.Returns(template.Object);
			var action = new SmtpContentFilterAction { AddInformationalPrefacePage = true };

			Stream result = PdfDocumentHelper.AddOfficeDocumentConversionPrefaceElement(templateService.Object, OriginalDocumentType.WordDocument, CreatePdf(2), action);

			Assert.True(model.UploadResult.Success);
			Assert.Equal(OriginalDocumentType.WordDocument, model.OriginalDocumentType);
			PdfDocument document = PdfReader.Open(result, PdfDocumentOpenMode.Import);
			// Two converted pages plus one preface page give 3.
			Assert.Equal(3, document.PageCount);
			// The first content stream of page one, decoded as Windows-1252, holds the preface's
			// text-drawing operators.
			string preface = Encoding.GetEncoding(1252).GetString(document.Pages[0].Contents.Elements.GetDictionary(0).Stream.UnfilteredValue);
			Assert.Contains("(Converted from Word & checked) Tj", preface);
			Assert.DoesNotContain("(x)", preface);
		}

		[Fact]
		public void HandsBackTheDocumentItselfWithoutPreface()
		{
			var pdf = CreatePdf(1);

			// The template service can be null because no preface is asked for; the very same
			// stream instance comes back.
			Assert.Same(pdf, PdfDocumentHelper.AddOfficeDocumentConversionPrefaceElement(null, OriginalDocumentType.ExcelSpreadsheet, pdf, new SmtpContentFilterAction()));
		}
	}
}
