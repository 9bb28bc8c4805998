namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Tells which attachments above the upload threshold of a content filter set are moved to the
	/// Web Portal. The names are stored in the configuration.
	/// </summary>
	public enum WebPortalUploadStrategy
	{
		/// <summary>
		/// Attachments stay in the mail.
		/// </summary>
		DoNotUpload = 0,

		/// <summary>
		/// Attachments that a content filter entry matched are uploaded to the Web Portal.
		/// </summary>
		UploadIfFiltered = 1
	}
}
