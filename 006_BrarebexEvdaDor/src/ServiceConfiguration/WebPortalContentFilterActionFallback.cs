namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Tells where the action for a file uploaded to the Web Portal comes from when a content filter
	/// entry names no Web Portal action. The names are stored in the configuration.
	/// </summary>
	public enum WebPortalContentFilterActionFallback
	{
		/// <summary>
		/// The entry gives no action for uploads and is passed over.
		/// </summary>
		Block = 0,

		/// <summary>
		/// The entry's action for untrusted mails, converted to a Web Portal action.
		/// </summary>
		DecideByActionForUntrustedMails = 1,

		/// <summary>
		/// The entry's action for trusted mails, converted to a Web Portal action.
		/// </summary>
		DecideByActionForTrustedMails = 2
	}
}
