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
		Unsecure
	}
}
