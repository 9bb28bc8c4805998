using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A set of <see cref="CertificateStoreLocation"/>s to search.
	/// </summary>
	[Flags]
	public enum CertificateStoreLocations
	{
		None = 0,

		/// <summary>
		/// The database stores of the gateway.
		/// </summary>
		LocalMachine = 1,
		Database = LocalMachine,
		Machine = LocalMachine,

		/// <summary>
		/// The keys of partners, kept in the database stores.
		/// </summary>
		ExternalPartners = LocalMachine,

		/// <summary>
		/// The Windows certificate stores.
		/// </summary>
		CurrentUser = 2,
		User = CurrentUser,

		Local = LocalMachine | CurrentUser,
		Known = Local,
		All = Local
	}
}
