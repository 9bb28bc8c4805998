/*
 * Converter variant that passes the source type PDF to the external converter.
 */
namespace Brarebex.EvdaDor.DocumentConverter
{
	public class PdfDocumentConverter : DocumentConverter
	{
		protected override string SourceType => "PDF";
	}
}
