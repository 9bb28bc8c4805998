/*
 * Converter variant that passes the source type Excel to the external converter.
 */
namespace Brarebex.EvdaDor.DocumentConverter
{
	public class ExcelToPdfDocumentConverter : DocumentConverter
	{
		protected override string SourceType => "Excel";
	}
}
