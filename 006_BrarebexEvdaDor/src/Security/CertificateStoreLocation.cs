namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Where a certificate store keeps its certificates.
	/// </summary>
	public enum CertificateStoreLocation
	{
		/// <summary>
		/// The stores of the gateway itself, kept in the database.
		/// </summary>
		LocalMachine = 0,

		/// <summary>
		/// The Windows certificate stores of the machine.
		/// </summary>
		CurrentUser = 1,

		/// <summary>
		/// The same as <see cref="CurrentUser"/>; the chains of user certificates are built with
		/// the user's address book store.
		/// </summary>
		User = CurrentUser,

		/// <summary>
		/// The certificate store tables of the database: the gateway's own stores, which
		/// <see cref="LocalMachine"/> names.
		/// </summary>
		Database = LocalMachine,

		/// <summary>
		/// The Windows certificate stores, which <see cref="CurrentUser"/> names.
		/// </summary>
		System = CurrentUser
	}
}
