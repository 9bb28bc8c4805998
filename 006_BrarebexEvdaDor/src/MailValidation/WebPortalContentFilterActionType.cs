namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// What the content filter does with a file uploaded to the Web Portal.
	/// </summary>
	public enum WebPortalContentFilterActionType
	{
		/// <summary>
		/// The file is taken as it is.
		/// </summary>
		NoChange = 0,

		/// <summary>
		/// The file is refused.
		/// </summary>
		Reject = 1
	}
}
