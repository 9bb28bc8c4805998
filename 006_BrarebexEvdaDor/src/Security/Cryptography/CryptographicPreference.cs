namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// What the sender's policy weighs higher when not every technology fits.
	/// </summary>
	public enum CryptographicPreference
	{
		/// <summary>
		/// Signing and encryption with one technology.
		/// </summary>
		SigningAndEncryption = 0,

		/// <summary>
		/// Encryption counts more than a signature: when the only available encryption technology
		/// cannot be used for signing, neither is done rather than signing with another technology.
		/// </summary>
		EncryptionOnly
	}
}
