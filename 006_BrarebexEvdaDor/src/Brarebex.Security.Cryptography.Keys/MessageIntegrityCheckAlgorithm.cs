namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// Defines the hash algorithms of a signature ("micalg" of RFC 1847).
	/// </summary>
	/// <remarks>
	/// The upper-case names are aliases with the same values.
	/// </remarks>
	public enum MessageIntegrityCheckAlgorithm
	{
		/// <summary>
		/// No algorithm is specified.
		/// </summary>
		None = 0,

		/// <summary>
		/// MD5.
		/// </summary>
		Md5 = 1,

		/// <summary>
		/// SHA-1.
		/// </summary>
		Sha1 = 2,

		/// <summary>
		/// SHA-256.
		/// </summary>
		Sha256 = 3,

		/// <summary>
		/// SHA-384.
		/// </summary>
		Sha384 = 4,

		/// <summary>
		/// SHA-512.
		/// </summary>
		Sha512 = 5,

		/// <summary>
		/// RIPEMD-160.
		/// </summary>
		Ripemd160 = 6,

		/// <summary>
		/// An algorithm that is not known.
		/// </summary>
		Unknown = 7,

		/// <summary>
		/// MD5; same as <see cref="Md5" />.
		/// </summary>
		MD5 = Md5,

		/// <summary>
		/// SHA-1; same as <see cref="Sha1" />.
		/// </summary>
		SHA1 = Sha1,

		/// <summary>
		/// SHA-256; same as <see cref="Sha256" />.
		/// </summary>
		SHA256 = Sha256,

		/// <summary>
		/// SHA-384; same as <see cref="Sha384" />.
		/// </summary>
		SHA384 = Sha384,

		/// <summary>
		/// SHA-512; same as <see cref="Sha512" />.
		/// </summary>
		SHA512 = Sha512,

		/// <summary>
		/// RIPEMD-160; same as <see cref="Ripemd160" />.
		/// </summary>
		RIPEMD160 = Ripemd160
	}
}
