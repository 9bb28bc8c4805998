namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Where a certificate store keeps its certificates.
	/// </summary>
	public enum CertificateStoreLocation
	{
		/// <summary>
		/// A Windows certificate store of the local machine.
		/// </summary>
		LocalMachine = 0,

		/// <summary>
		/// A Windows certificate store of the current user.
		/// </summary>
		CurrentUser = 1,

		/// <summary>
		/// The same as <see cref="CurrentUser"/>; the chains of user certificates are built with
		/// the user's address book store.
		/// </summary>
		User = CurrentUser,

		/// <summary>
		/// The certificate store tables of the database.
		/// </summary>
		Database = 2,

		/// <summary>
		/// The stores of the Windows system itself, such as the trusted root authorities.
		/// </summary>
		System = 3
	}
}
