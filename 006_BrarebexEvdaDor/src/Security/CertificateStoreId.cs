namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Names one certificate store, or with <see cref="AllTrusted"/> and <see cref="All"/> a group of them. The other names are
	/// the same stores as the callers know them (the Windows store names, the roles of the database stores).
	/// </summary>
	public enum CertificateStoreId
	{
		/// <summary>
		/// The gateway's own certificates with their private keys (the Windows "My" store).
		/// </summary>
		LocalMachinePersonal = 0,
		Permissions = LocalMachinePersonal,
		Gateway = LocalMachinePersonal,
		Private = LocalMachinePersonal,
		Local = LocalMachinePersonal,
		LocalUsers = LocalMachinePersonal,

		/// <summary>
		/// Public certificates of others (the Windows "TrustedPeople" store).
		/// </summary>
		LocalMachine = 1,
		TrustedPeople = LocalMachine,
		CertificateImport = LocalMachine,
		Public = LocalMachine,
		PartnerCompaniesPublicKeys = LocalMachine,

		/// <summary>
		/// Intermediate certification authorities.
		/// </summary>
		Intermediate = 2,
		CertificateAuthorities = Intermediate,
		CertificationAuthorities = Intermediate,

		/// <summary>
		/// Trusted root certification authorities.
		/// </summary>
		Root = 3,
		Trusted = Root,

		/// <summary>
		/// Certificates and keys waiting to be approved.
		/// </summary>
		Quarantined = 4,
		Quarantine = Quarantined,
		QuarantineImport = Quarantined,

		/// <summary>
		/// Every store but the quarantine.
		/// </summary>
		AllTrusted = 5,

		/// <summary>
		/// Every store.
		/// </summary>
		All = 6
	}

	/// <summary>
	/// Extension methods for <see cref="CertificateStoreId"/>.
	/// </summary>
	public static class CertificateStoreIdExtension
	{
		/// <summary>
		/// Returns the stores the id names as flags.
		/// </summary>
		public static CertificateStoreIds ToCertificateStoreIds(this CertificateStoreId storeId)
		{
			switch (storeId)
			{
				case CertificateStoreId.LocalMachinePersonal:
					return CertificateStoreIds.LocalMachinePersonal;
				case CertificateStoreId.LocalMachine:
					return CertificateStoreIds.LocalMachineMyStore;
				case CertificateStoreId.Intermediate:
					return CertificateStoreIds.IntermediateCertificates;
				case CertificateStoreId.Root:
					return CertificateStoreIds.RootCertificates;
				case CertificateStoreId.Quarantined:
					return CertificateStoreIds.QuarantinedStores;
				case CertificateStoreId.AllTrusted:
					return CertificateStoreIds.AllTrusted;
				case CertificateStoreId.All:
					return CertificateStoreIds.All;
				default:
					throw new System.ComponentModel.InvalidEnumArgumentException(nameof(storeId), (int)storeId, typeof(CertificateStoreId));
			}
		}
	}
}
