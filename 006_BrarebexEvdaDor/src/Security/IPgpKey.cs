namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// An OpenPGP key (public key ring and, where present, secret key ring) as held by the
	/// certificate stores; the signature and encryption services sign, encrypt and decrypt with it.
	/// </summary>
	public interface IPgpKey
	{
		/// <summary>
		/// Gets the description of the key: identities, footprint, validity and subkeys.
		/// </summary>
		PgpKeyDescription KeyInfo { get; }

		/// <summary>
		/// Gets the public key ring (binary).
		/// </summary>
		byte[] SerializedPublicKey { get; }

		/// <summary>
		/// Gets the secret key ring (binary, unprotected), or <see langword="null" /> without private key.
		/// </summary>
		byte[] SerializedPrivateKey { get; }

		/// <summary>
		/// Gets whether the key is valid now.
		/// </summary>
		bool IsValid();

		/// <summary>
		/// Certifies the primary identity of <paramref name="pgpKey"/> with this key.
		/// </summary>
		void Sign(IPgpKey pgpKey);
	}
}
