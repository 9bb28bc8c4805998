/*
 * Optionally puts an informational preface page in front of a converted PDF. A Razor template
 * fills a model with the download link, approval settings, upload result and original document
 * type, and the rendered HTML becomes the new first page.
 */
using System;
using System.IO;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.WebPortal;

using EvoPdf;

namespace Brarebex.EvdaDor.DocumentConverter
{
	public static class PdfDocumentHelper
	{
		public static Stream AddOfficeDocumentConversionPrefaceElement(ITemplateService templateService, OriginalDocumentType originalDocumentType, Stream pdfDocument, ContentFilterAction action, Uri downloadLinkOriginalDocument = null, LargeFileUploadFailedException uploadError = null)
		{
			// When the action asks for no preface, the input stream is returned as is, unread.
			if (!action.AddInformationalPrefacePage)
				return pdfDocument;

			var document = new Document(pdfDocument) {LicenseKey = "EVOPDF_LICENSE_KEY"};

			var element = CreatePrefaceElement(templateService, originalDocumentType, downloadLinkOriginalDocument, action, uploadError);
			// Index 0 makes the preface the first page, in A4 portrait with no margins.
			PdfPage page = document.InsertPage(0, PdfPageSize.A4, Margins.Empty, PdfPageOrientation.Portrait);
			page.AddElement(element);

			var stream = new ClonableHybridMemoryStream();
			document.Save(stream);
			// Rewinds the new stream so the caller reads it from the start.
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		private static HtmlToPdfElement CreatePrefaceElement(ITemplateService templateService, OriginalDocumentType originalDocumentType, Uri url, ContentFilterAction action, LargeFileUploadFailedException uploadError)
		{
			// A missing upload error counts as a successful upload; otherwise the error message is
			// passed to the template.
			var uploadResult = uploadError == null ? new OriginalDocumentUploadResult(true, null) : new OriginalDocumentUploadResult(false, uploadError.Message);
			var templateModel = new OfficePdfPrefaceDocumentModel(url, action.RequireAdministrativeApproval, action.AutoApproveThreshold, uploadResult, originalDocumentType);
			var template = templateService.GetRazorTemplate("ConvertOfficeDocumentToPdfPreface", templateModel);

			var writer = new StringWriter();
			template.Execute(writer, true);

			var element = new HtmlToPdfElement(writer.ToString(), new Uri("file://" + templateService.TemplatePath).AbsoluteUri);
			return element;
		}
	}
}
