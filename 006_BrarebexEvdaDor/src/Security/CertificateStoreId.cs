namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The certificate stores. (Smallest version the key stores need.)
	/// </summary>
	public enum CertificateStoreId
	{
		/// <summary>
		/// The certificates and keys of the internal users, with their private keys.
		/// </summary>
		Private,

		/// <summary>
		/// The public certificates and keys of partners.
		/// </summary>
		Public
	}
}
