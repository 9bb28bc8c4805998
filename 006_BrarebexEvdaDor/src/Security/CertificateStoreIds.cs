using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A set of certificate stores, used by the filters to say where to search.
	/// </summary>
	[Flags]
	public enum CertificateStoreIds
	{
		None = 0,
		LocalMachinePersonal = 1,
		LocalMachineMyStore = 2,
		IntermediateCertificates = 4,
		RootCertificates = 8,
		QuarantinedStores = 16,

		/// <summary>
		/// The stores that hold PGP keys (the database stores of personal, public and quarantined keys).
		/// </summary>
		AllPgpStores = LocalMachinePersonal | LocalMachineMyStore | QuarantinedStores,
		AllTrusted = LocalMachinePersonal | LocalMachineMyStore | IntermediateCertificates | RootCertificates,
		All = AllTrusted | QuarantinedStores
	}
}
