namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// What becomes of the original of a document the content filter disarmed.
	/// </summary>
	public enum DocumentRetentionType
	{
		/// <summary>
		/// Only the disarmed document is delivered.
		/// </summary>
		Discard = 0,

		/// <summary>
		/// The original is kept on the Web Portal.
		/// </summary>
		KeepOnWebPortal = 1
	}
}
