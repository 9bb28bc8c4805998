namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The padding of RSA key transport; None leaves the choice to the defaults.
	/// </summary>
	public enum RsaEncryptionPadding
	{
		None = 0,

		OaepSha1
	}
}
