namespace Brarebex.EvdaDor.Dmarc
{
	/// <summary>
	/// Defines the signing algorithms of a DKIM signature (the "a" tag of a DKIM-Signature header).
	/// </summary>
	/// <remarks>
	/// The names ending in <c>Algorithm</c> are aliases with the same values.
	/// </remarks>
	public enum DkimAlgorithm
	{
		/// <summary>
		/// The algorithm is missing or not supported.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// rsa-sha1 (RFC 6376).
		/// </summary>
		Rsa_Sha1 = 1,

		/// <summary>
		/// rsa-sha256 (RFC 6376).
		/// </summary>
		Rsa_Sha256 = 2,

		/// <summary>
		/// ed25519-sha256 (RFC 8463).
		/// </summary>
		Ed25519_Sha256 = 3,

		/// <summary>
		/// rsa-sha1; same as <see cref="Rsa_Sha1" />.
		/// </summary>
		RsaSha1Algorithm = Rsa_Sha1,

		/// <summary>
		/// rsa-sha256; same as <see cref="Rsa_Sha256" />.
		/// </summary>
		RsaSha256Algorithm = Rsa_Sha256,

		/// <summary>
		/// ed25519-sha256; same as <see cref="Ed25519_Sha256" />.
		/// </summary>
		Ed25519Sha256Algorithm = Ed25519_Sha256
	}
}
