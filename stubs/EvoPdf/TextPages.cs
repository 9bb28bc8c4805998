// Stand-in for EVO's renderers: writes plain text onto PDF pages with PDFsharp, in the standard Helvetica font (no
// font file needed), so the text of the converted document can be read back from the PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace EvoPdf
{
	/// <summary>
	/// Lays text out line by line from a page's top margin; text that does not fit goes on to pages of the same size
	/// inserted after it.
	/// </summary>
	internal static class TextPages
	{
		internal const double FontSize = 10;
		internal const double LineHeight = 12;
		internal const double Padding = 36;

		/// <summary>
		/// Helvetica's mean glyph width is about half the font size; lines are wrapped at the width this gives.
		/// </summary>
		private const double MeanCharWidth = FontSize * 0.5;

		private static readonly Encoding WinAnsi = Encoding.GetEncoding(1252);

		/// <summary>
		/// A new PDF of A4 portrait pages holding the text.
		/// </summary>
		internal static void WriteDocument(string text, Stream output)
		{
			using (var document = new PdfDocument())
			{
				var page = document.AddPage();
				page.MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(PdfPageSize.A4.Width, PdfPageSize.A4.Height));
				Write(document, page, Margins.Empty, 0, text);
				document.Save(output, false);
			}
		}

		/// <summary>
		/// Writes the text onto the page starting top lines down from its top margin; returns the page and the
		/// offset below the last line.
		/// </summary>
		internal static (PdfSharp.Pdf.PdfPage, double) Write(PdfDocument document, PdfSharp.Pdf.PdfPage page, Margins margins, double top, string text)
		{
			var box = page.MediaBox;
			double left = Math.Max(margins.Left, Padding);
			double right = Math.Max(margins.Right, Padding);
			double topMargin = Math.Max(margins.Top, Padding);
			double bottom = Math.Max(margins.Bottom, Padding);
			int lineLength = Math.Max(1, (int)((box.Width - left - right) / MeanCharWidth));
			int linesPerPage = Math.Max(1, (int)((box.Height - topMargin - bottom) / LineHeight));

			var lines = Wrap(text, lineLength);
			int first = 0;
			int line = (int)(top / LineHeight);
			while (true)
			{
				int count = Math.Min(lines.Count - first, Math.Max(0, linesPerPage - line));
				AppendLines(document, page, left, box.Height - topMargin - line * LineHeight, lines.GetRange(first, count));
				first += count;
				line += count;
				if (first >= lines.Count)
					return (page, line * LineHeight);

				int index = IndexOf(document, page) + 1;
				page = document.InsertPage(index);
				page.MediaBox = new PdfRectangle(new XPoint(box.X1, box.Y1), new XPoint(box.X2, box.Y2));
				line = 0;
			}
		}

		private static int IndexOf(PdfDocument document, PdfSharp.Pdf.PdfPage page)
		{
			for (int i = 0; i < document.PageCount; i++)
			{
				if (ReferenceEquals(document.Pages[i], page))
					return i;
			}
			return document.PageCount - 1;
		}

		/// <summary>
		/// Splits the text at line breaks, expands tabs and breaks lines longer than lineLength at a space where
		/// there is one.
		/// </summary>
		internal static List<string> Wrap(string text, int lineLength)
		{
			var lines = new List<string>();
			foreach (string rawLine in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
			{
				string rest = rawLine.Replace("\t", "    ").TrimEnd();
				while (rest.Length > lineLength)
				{
					int cut = rest.LastIndexOf(' ', lineLength);
					if (cut <= 0)
						cut = lineLength;
					lines.Add(rest.Substring(0, cut));
					rest = rest.Substring(cut).TrimStart();
				}
				lines.Add(rest);
			}
			return lines;
		}

		private static void AppendLines(PdfDocument document, PdfSharp.Pdf.PdfPage page, double x, double y, List<string> lines)
		{
			if (lines.Count == 0)
				return;

			string fontName = AddFont(document, page);
			var content = new MemoryStream();
			WriteAscii(content, FormattableString.Invariant($"BT /{fontName} {FontSize} Tf {LineHeight} TL {x} {y - FontSize} Td\n"));
			foreach (string line in lines)
			{
				content.WriteByte((byte)'(');
				foreach (byte b in WinAnsi.GetBytes(line))
				{
					if (b == '(' || b == ')' || b == '\\')
						content.WriteByte((byte)'\\');
					content.WriteByte(b);
				}
				WriteAscii(content, ") Tj T*\n");
			}
			WriteAscii(content, "ET\n");

			var pageContent = page.Contents.AppendContent();
			pageContent.CreateStream(content.ToArray());
		}

		/// <summary>
		/// Puts a Helvetica font (WinAnsiEncoding) into the page's resources and returns its resource name.
		/// </summary>
		private static string AddFont(PdfDocument document, PdfSharp.Pdf.PdfPage page)
		{
			const string name = "EvoText";

			PdfDictionary resources = page.Elements.GetDictionary("/Resources");
			if (resources == null)
			{
				resources = new PdfDictionary(document);
				page.Elements["/Resources"] = resources;
			}

			PdfDictionary fonts = resources.Elements.GetDictionary("/Font");
			if (fonts == null)
			{
				fonts = new PdfDictionary(document);
				resources.Elements["/Font"] = fonts;
			}

			if (!fonts.Elements.ContainsKey("/" + name))
			{
				var font = new PdfDictionary(document);
				font.Elements["/Type"] = new PdfName("/Font");
				font.Elements["/Subtype"] = new PdfName("/Type1");
				font.Elements["/BaseFont"] = new PdfName("/Helvetica");
				font.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
				document.Internals.AddObject(font);
				fonts.Elements["/" + name] = font.Reference;
			}

			return name;
		}

		private static void WriteAscii(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
