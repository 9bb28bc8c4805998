namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The kind of key a key store row or certificate store entry refers to.
	/// </summary>
	/// <remarks>
	/// The longer names are aliases with the same values.
	/// </remarks>
	public enum KeyType
	{
		/// <summary>
		/// An X.509 certificate, identified by its thumbprint.
		/// </summary>
		X509 = 0,

		/// <summary>
		/// An OpenPGP key, identified by its footprint.
		/// </summary>
		Pgp = 1,

		/// <summary>
		/// Same as <see cref="X509" />.
		/// </summary>
		X509Certificate = X509,

		/// <summary>
		/// Same as <see cref="X509" />.
		/// </summary>
		Certificate = X509,

		/// <summary>
		/// Same as <see cref="Pgp" />.
		/// </summary>
		PgpKey = Pgp,

		/// <summary>
		/// Same as <see cref="Pgp" />.
		/// </summary>
		OpenPgpPublicKey = Pgp
	}
}
