namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The place of a certificate in a chain.
	/// </summary>
	public enum CertificateType
	{
		/// <summary>
		/// Not an X.509 certificate (a PGP key).
		/// </summary>
		None = 0,

		/// <summary>
		/// An end-entity certificate of a person or a domain.
		/// </summary>
		Personal,

		/// <summary>
		/// A CA certificate issued by another CA.
		/// </summary>
		Intermediate,

		/// <summary>
		/// A self-issued CA certificate.
		/// </summary>
		Root
	}
}
