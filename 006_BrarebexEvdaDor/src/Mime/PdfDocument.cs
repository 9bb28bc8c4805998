using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Mime
{
	/// <summary>
	/// Tells PDF documents by their mime type.
	/// </summary>
	public static class PdfDocument
	{
		public static bool IsPdfDocument([CanBeNull] string mimeType)
		{
			return MimeTypes.IsMimeType(mimeType, "application/pdf");
		}
	}
}
