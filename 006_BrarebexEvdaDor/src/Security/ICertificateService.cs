using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The access point to the certificates and PGP keys of all certificate stores.
	/// </summary>
	public interface ICertificateService
	{
		event EventHandler<CertificateCollectionEventArgs> CertificatesAdded;

		event EventHandler<PgpKeyCollectionEventArgs> PgpKeysAdded;

		event EventHandler<PgpKeyCollectionEventArgs> PgpKeysChanged;

		event EventHandler<CertificateThumbprintCollectionEventArgs> CertificatesOrPgpKeysRemoved;

		/// <summary>
		/// Finds certificates and keys matching the filter.
		/// </summary>
		IEnumerable<CertificateData> Find(CertificateFilter filter);

		/// <summary>
		/// Finds a certificate by its thumbprint; null when there is none.
		/// </summary>
		X509Certificate2 FindX509CertificateByThumbprint([NotNull] string certificateThumbprint, CertificateStoreId storeId, [CanBeNull] string certificatePin = null, CertificateStoreLocations locations = CertificateStoreLocations.All);

		/// <summary>
		/// Finds a PGP key by its footprint; null when there is none.
		/// </summary>
		IPgpKey FindPgpKeyByFootPrint(string thumbprint, CertificateStoreId storeId);

		X509Certificate2 GetQuarantinedCertificate(string thumbprint);

		IPgpKey GetQuarantinedPgpKey(string footprint);

		/// <summary>
		/// Imports certificates into the stores their type and the trust select.
		/// </summary>
		void ImportCertificates(IEnumerable<X509Certificate2> certificates, KeyImportTrust trust);

		/// <summary>
		/// Imports PGP keys into the stores the trust selects.
		/// </summary>
		void ImportPgpKeys([NotNull] IEnumerable<SerializedPgpKey> keys, KeyImportTrust trust);

		/// <summary>
		/// Removes certificates and keys from the stores at the locations.
		/// </summary>
		void RemoveCertificates(IEnumerable<string> certificateThumbprints, CertificateStoreLocations storeLocations);
	}
}
