using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using InfiniTec.Diagnostics;

using Brarebex.Net;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// One certificate store the <see cref="CertificateService"/> searches and writes: a Windows store or a database store.
	/// </summary>
	public interface ICertificateStore
	{
		CertificateStoreLocation CertificateStoreLocation { get; }

		CertificateStoreId StoreId { get; }

		bool IsInitialized { get; }

		/// <summary>
		/// Gets a value indicating whether root and intermediate certificates replicated from other servers may be added.
		/// </summary>
		bool AreAutomaticRootCertificateUpdatesAllowed { get; }

		/// <summary>
		/// Selects the store and loads its entries; called once before any other member.
		/// </summary>
		void Initialize(CertificateStoreId storeId, Trace trace, ICertificateService certificateService);

		IEnumerable<CertificateData> GetCertificates(CertificateFilter filter);

		IEnumerable<X509Certificate2> GetCertificatesByThumbprints(IEnumerable<string> thumbprints);

		IEnumerable<IPgpKey> GetPgpKeysByFootprints(IEnumerable<string> thumbprints);

		/// <summary>
		/// Adds certificates and returns those that were added.
		/// </summary>
		IEnumerable<X509Certificate2> Add(IEnumerable<X509Certificate2> certificates, bool replicateCertificates);

		/// <summary>
		/// Adds PGP keys and returns those that were added.
		/// </summary>
		IEnumerable<IPgpKey> Add(IEnumerable<IPgpKey> keys, bool replicateCertificate);

		/// <summary>
		/// Removes certificates and keys and returns the thumbprints of those that were removed.
		/// </summary>
		IEnumerable<string> Remove(IEnumerable<string> certificateThumbprints, bool replicateEntries);

		IPgpKey UpdatePgpKey(string thumbprint, IEnumerable<EmailAddressWithDisplayName> associatedMailAddresses);

		void GrantPrivateKeyAccessToPrincipal(string thumbprint, IdentityReference principal);

		/// <summary>
		/// Hands every entry of the store as replication artifacts to the action.
		/// </summary>
		void ReplicateAllEntries(Action<IEnumerable<ReplicationArtifact>> action);
	}
}
