/*
 * Decides whether an attachment is a Word document or an Excel spreadsheet. Both public checks
 * share one routine, each with its own list of mime types and legacy extensions. A direct mime
 * type match wins first. Only when the type is generic OLE storage does the file extension decide.
 */
using System;
using System.IO;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Mime
{
	/// <summary>
	/// Tells Word documents and Excel spreadsheets by their mime type. Legacy Office files are all
	/// detected as OLE storage, so for them the file name extension decides.
	/// </summary>
	public static class OfficeDocument
	{
		/// <summary>
		/// The single generic type that legacy binary Office files are given, which is why the
		/// extension lists exist.
		/// </summary>
		private const string OleStorage = "application/x-ole-storage";

		private static readonly string[] WordMimeTypes =
		{
			"application/msword",
			"application/macroenabled-msword",
			"application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			"application/vnd.openxmlformats-officedocument.wordprocessingml.template",
			"application/vnd.ms-word.document.macroenabled.12",
			"application/vnd.ms-word.template.macroenabled.12"
		};

		private static readonly string[] WordExtensions = { ".doc", ".dot" };

		private static readonly string[] ExcelMimeTypes =
		{
			"application/msexcel",
			"application/macroenabled-msexcel",
			"application/vnd.ms-excel",
			"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
			"application/vnd.openxmlformats-officedocument.spreadsheetml.template",
			"application/vnd.ms-excel.sheet.macroenabled.12",
			"application/vnd.ms-excel.template.macroenabled.12"
		};

		private static readonly string[] ExcelExtensions = { ".xls", ".xlt" };

		public static bool IsWordDocument([CanBeNull] string mimeType, [CanBeNull] string fileName)
		{
			return IsOfType(mimeType, fileName, WordMimeTypes, WordExtensions);
		}

		public static bool IsExcelSpreadSheet([CanBeNull] string mimeType, [CanBeNull] string fileName)
		{
			return IsOfType(mimeType, fileName, ExcelMimeTypes, ExcelExtensions);
		}

		/// <summary>
		/// The first test that matches among the type's mime types returns true at once. After
		/// that, the only other route to true is OLE storage together with a legacy extension.
		/// </summary>
		private static bool IsOfType(string mimeType, string fileName, string[] mimeTypes, string[] legacyExtensions)
		{
			if (mimeTypes.Any(x => MimeTypes.IsMimeType(mimeType, x)))
				return true;

			// The extension comparison ignores case. For example, "application/x-ole-storage" with
			// "Report.DOC" gives ".DOC", which matches ".doc", so the result is true. A null file
			// name becomes empty text, has no extension and yields false.
			return MimeTypes.IsMimeType(mimeType, OleStorage)
				&& legacyExtensions.Contains(Path.GetExtension(fileName ?? string.Empty), StringComparer.OrdinalIgnoreCase);
		}
	}
}
