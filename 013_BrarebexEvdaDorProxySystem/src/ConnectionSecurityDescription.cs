namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Describes how an SMTP connection was secured.
	/// </summary>
	public enum ConnectionSecurityDescription
	{
		/// <summary>
		/// The connection was not encrypted.
		/// </summary>
		Unsecure,

		/// <summary>
		/// The connection was encrypted after a STARTTLS command.
		/// </summary>
		StartTls,

		/// <summary>
		/// The connection was encrypted from the start (SMTPS).
		/// </summary>
		Tls
	}
}
