namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// Defines the algorithms content or keys of a message are encrypted with.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		/// <summary>
		/// RC2.
		/// </summary>
		Rc2 = 0,

		/// <summary>
		/// Triple DES.
		/// </summary>
		TripleDes = 1,

		/// <summary>
		/// AES with 128 bits.
		/// </summary>
		Aes128 = 2,

		/// <summary>
		/// AES with 192 bits.
		/// </summary>
		Aes192 = 3,

		/// <summary>
		/// AES with 256 bits.
		/// </summary>
		Aes256 = 4,

		/// <summary>
		/// IDEA.
		/// </summary>
		Idea = 5,

		/// <summary>
		/// CAST-128.
		/// </summary>
		Cast128 = 6,

		/// <summary>
		/// RC6.
		/// </summary>
		Rc6 = 7,

		/// <summary>
		/// Twofish.
		/// </summary>
		Twofish = 8,

		/// <summary>
		/// Camellia.
		/// </summary>
		Camellia = 9,

		/// <summary>
		/// AES-GCM with 128 bits.
		/// </summary>
		AesGcm128 = 10,

		/// <summary>
		/// AES-GCM with 256 bits.
		/// </summary>
		AesGcm256 = 11,

		/// <summary>
		/// RSA with OAEP padding, for the key transport.
		/// </summary>
		RSAOAEP = 12
	}
}
