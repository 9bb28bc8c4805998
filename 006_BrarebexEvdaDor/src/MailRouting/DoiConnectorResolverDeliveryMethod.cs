namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// How the DOI send connector delivers a mail into the DOI network.
	/// </summary>
	public enum DoiConnectorResolverDeliveryMethod
	{
		/// <summary>
		/// Directly to the server the mailer table names for the recipient domain.
		/// </summary>
		DirectDelivery = 0,

		/// <summary>
		/// Always through the DOI smarthost.
		/// </summary>
		DoiSmarthost = 1
	}
}
