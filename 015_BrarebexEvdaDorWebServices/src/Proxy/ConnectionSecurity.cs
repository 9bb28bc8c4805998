namespace Brarebex.EvdaDor.WebServices.Proxy
{
	/// <summary>
	/// How a connection of a connector or dispatcher is secured with TLS.
	/// </summary>
	public enum ConnectionSecurity
	{
		/// <summary>
		/// The connection is not encrypted.
		/// </summary>
		None = 0,

		/// <summary>
		/// The connection is encrypted from the start (SMTPS, POP3S).
		/// </summary>
		Tls = 1,

		/// <summary>
		/// STARTTLS is used when the other side offers it; otherwise the connection stays unencrypted.
		/// </summary>
		OptionalStartTls = 2,

		/// <summary>
		/// STARTTLS is required; the connection is dropped when it cannot be secured.
		/// </summary>
		MandatoryStartTls = 3,

		/// <summary>
		/// STARTTLS is required and the certificate of the other side must be valid, as the De-Mail
		/// providers demand.
		/// </summary>
		SecureWithStartTls = 4
	}
}
