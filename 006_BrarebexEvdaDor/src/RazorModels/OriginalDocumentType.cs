namespace Brarebex.EvdaDor.RazorModels
{
	/// <summary>
	/// The kind of document an attachment was before it was disarmed.
	/// </summary>
	public enum OriginalDocumentType
	{
		/// <summary>
		/// Not a document that can be disarmed, or nothing was disarmed.
		/// </summary>
		Undefined,

		WordDocument,

		ExcelSpreadsheet,

		PdfDocument
	}
}
