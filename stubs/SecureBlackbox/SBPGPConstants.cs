// Replaces SecureBlackbox's OpenPGP classes (here: the SBPGPConstants enums) and hands the work on to BouncyCastle.
namespace SBPGPConstants
{
	/// <summary>
	/// How a secret key is protected: not at all, or with its passphrase under AES-256.
	/// </summary>
	public enum TSBPGPProtectionType
	{
		ptNone,
		ptHigh
	}

	/// <summary>
	/// The signature subpackets a signature may be given before it is made.
	/// </summary>
	public enum TSBPGPSignatureExtension
	{
		seExtPreferredSymmetricAlgorithms,
		seExtPreferredHashAlgorithms
	}
}
