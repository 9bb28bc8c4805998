namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// Defines which recipients a mail downloaded by a POP3 connector is delivered to. Zero is no
	/// member, so an unset value is rejected.
	/// </summary>
	public enum Pop3RecipientAddressResolution
	{
		/// <summary>
		/// Every mail is delivered to the fallback address of the connector.
		/// </summary>
		FallbackAddress = 1,

		/// <summary>
		/// The mail is delivered to the local addresses in its To and Cc headers; a mail without
		/// such an address goes to the fallback address.
		/// </summary>
		HeaderAddresses = 2
	}
}
