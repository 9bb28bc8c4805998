// Stand-in for EVO's PDF document class (EvoPdf.Document) and the page layout values the callers pass.
using System;
using System.IO;
using PdfSharp.Pdf.IO;

namespace EvoPdf
{
	/// <summary>
	/// An existing PDF document, opened for changes with PDFsharp.
	/// </summary>
	public class Document : IDisposable
	{
		private readonly PdfSharp.Pdf.PdfDocument _Pdf;

		public Document(Stream pdfStream)
		{
			_Pdf = PdfReader.Open(pdfStream, PdfDocumentOpenMode.Modify);
		}

		/// <summary>
		/// Kept as given; the stand-in checks no licence.
		/// </summary>
		public string LicenseKey { get; set; }

		/// <summary>
		/// Inserts an empty page at the index (0 puts it before every page).
		/// </summary>
		public PdfPage InsertPage(int index, PdfPageSize pageSize, Margins margins, PdfPageOrientation orientation)
		{
			var page = _Pdf.InsertPage(index);
			bool landscape = orientation == PdfPageOrientation.Landscape;
			page.MediaBox = new PdfSharp.Pdf.PdfRectangle(new PdfSharp.Drawing.XPoint(0, 0), new PdfSharp.Drawing.XPoint(landscape ? pageSize.Height : pageSize.Width, landscape ? pageSize.Width : pageSize.Height));
			return new PdfPage(_Pdf, page, margins);
		}

		public void Save(Stream stream)
		{
			_Pdf.Save(stream, false);
		}

		public void Dispose()
		{
			_Pdf.Dispose();
		}
	}

	/// <summary>
	/// A page of a Document; elements are laid out one below the other.
	/// </summary>
	public class PdfPage
	{
		private readonly PdfSharp.Pdf.PdfDocument _Pdf;
		private PdfSharp.Pdf.PdfPage _Page;
		private readonly Margins _Margins;
		private double _Top;

		internal PdfPage(PdfSharp.Pdf.PdfDocument pdf, PdfSharp.Pdf.PdfPage page, Margins margins)
		{
			_Pdf = pdf;
			_Page = page;
			_Margins = margins;
		}

		/// <summary>
		/// Writes the element's text below what the page already holds; what does not fit goes on pages inserted
		/// after it.
		/// </summary>
		public void AddElement(HtmlToPdfElement element)
		{
			(_Page, _Top) = TextPages.Write(_Pdf, _Page, _Margins, _Top, element.Text);
		}
	}

	/// <summary>
	/// A page size in points (1/72 inch), portrait.
	/// </summary>
	public class PdfPageSize
	{
		public static readonly PdfPageSize A4 = new PdfPageSize(595, 842);

		public PdfPageSize(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public float Width { get; }

		public float Height { get; }
	}

	/// <summary>
	/// Page margins in points.
	/// </summary>
	public class Margins
	{
		public static readonly Margins Empty = new Margins(0, 0, 0, 0);

		public Margins(float left, float right, float top, float bottom)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
		}

		public float Left { get; }

		public float Right { get; }

		public float Top { get; }

		public float Bottom { get; }
	}

	public enum PdfPageOrientation
	{
		Portrait,
		Landscape
	}
}
