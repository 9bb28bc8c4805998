namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A PGP key as the certificate stores hold it.
	/// </summary>
	public interface IPgpKey
	{
		PgpKeyDescription KeyInfo { get; }

		byte[] SerializedPublicKey { get; }

		byte[] SerializedPrivateKey { get; }
	}
}
