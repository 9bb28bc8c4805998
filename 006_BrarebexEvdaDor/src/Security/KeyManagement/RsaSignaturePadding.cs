namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The padding of RSA signatures; None leaves the choice to the defaults.
	/// </summary>
	public enum RsaSignaturePadding
	{
		None = 0,

		Sha1
	}
}
