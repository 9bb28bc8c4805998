using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The certificate and PGP key stores. (Smallest version the key stores need; the certificate
	/// service's own version supersedes it.)
	/// </summary>
	public interface ICertificateService
	{
		event EventHandler<CertificateCollectionEventArgs> CertificatesAdded;

		event EventHandler<PgpKeyCollectionEventArgs> PgpKeysAdded;

		event EventHandler<PgpKeyCollectionEventArgs> PgpKeysChanged;

		event EventHandler<CertificateThumbprintCollectionEventArgs> CertificatesOrPgpKeysRemoved;

		X509Certificate2 FindX509CertificateByThumbprint([NotNull] string certificateThumbprint, CertificateStoreId storeId, [CanBeNull] string certificatePin = null, CertificateStoreLocations locations = CertificateStoreLocations.All);

		IPgpKey FindPgpKeyByFootPrint(string thumbprint, CertificateStoreId storeId);

		void ImportCertificates(IEnumerable<X509Certificate2> certificates, KeyImportTrust trust);

		void ImportPgpKeys([NotNull] IEnumerable<SerializedPgpKey> keys, KeyImportTrust trust);

		void RemoveCertificates(IEnumerable<string> certificateThumbprints, CertificateStoreLocations storeLocations);
	}
}
