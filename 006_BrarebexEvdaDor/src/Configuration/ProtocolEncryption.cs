namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// Whether a connection to a service is encrypted.
	/// </summary>
	public enum ProtocolEncryption
	{
		None = 0,

		Tls = 1
	}
}
