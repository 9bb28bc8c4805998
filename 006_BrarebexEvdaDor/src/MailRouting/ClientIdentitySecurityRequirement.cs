namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// Whether an SMTP receive connector asks its clients for a TLS client certificate.
	/// </summary>
	public enum ClientIdentitySecurityRequirement
	{
		/// <summary>
		/// No client certificate is requested.
		/// </summary>
		None,

		/// <summary>
		/// A client certificate is requested; clients without one are accepted.
		/// </summary>
		Optional,

		/// <summary>
		/// Clients must present a valid certificate, or the connection is refused.
		/// </summary>
		Required
	}
}
