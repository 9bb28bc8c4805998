namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// The content encryption algorithms of S/MIME and OpenPGP messages.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		TripleDes = 0,

		Aes128,

		Aes192,

		Aes256,

		AesGcm128,

		AesGcm256,

		Rc2,

		Rc6,

		Camellia,

		Cast128,

		Idea,

		Twofish,

		/// <summary>
		/// RSA-OAEP key transport.
		/// </summary>
		RSAOAEP
	}
}
