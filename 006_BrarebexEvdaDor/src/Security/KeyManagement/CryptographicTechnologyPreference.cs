namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The technology used to encrypt or sign mails to a partner.
	/// </summary>
	public enum CryptographicTechnologyPreference
	{
		None = 0,

		/// <summary>
		/// The technology is chosen by the keys that are available for the recipient.
		/// </summary>
		CheckRecipientCapabilities,

		Smime,

		Pgp
	}
}
