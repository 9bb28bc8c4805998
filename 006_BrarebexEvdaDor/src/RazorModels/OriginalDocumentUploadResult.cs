namespace Brarebex.EvdaDor.RazorModels
{
	/// <summary>
	/// Whether the original of a converted document was uploaded to the web portal, and why not.
	/// </summary>
	public class OriginalDocumentUploadResult
	{
		public OriginalDocumentUploadResult(bool success, string errorMessage)
		{
			Success = success;
			ErrorMessage = errorMessage;
		}

		public bool Success { get; }

		/// <summary>
		/// The reason the upload failed; null when it succeeded.
		/// </summary>
		public string ErrorMessage { get; }
	}
}
