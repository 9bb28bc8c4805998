/*
 * Converter variant that passes the source type Word to the external converter.
 */
namespace Brarebex.EvdaDor.DocumentConverter
{
	public class WordToPdfDocumentConverter : DocumentConverter
	{
		protected override string SourceType => "Word";
	}
}
