using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// A certificate store implementation using the certificate database with in memory x509 store.
    /// </summary>
    internal abstract class DatabaseCertificateStoreWithChainRelation : DatabaseCertificateStore
    {
        /// <summary>
        /// In-memory store of the chain engine that mirrors the database contents.
        /// </summary>
        private readonly IX509Store _Store;
        private readonly ICertificateValidator _CertificateValidator;

        protected DatabaseCertificateStoreWithChainRelation(
            IX509Store store,
            [NotNull] IDatabaseService database,
            [NotNull] IReplicationService replicationService,
            [NotNull] IIssueService issueService,
            [NotNull] ISecureDataService secureDataService,
            [NotNull] Lazy<IDatabaseMonitor> databaseMonitor,
            [NotNull] ICertificateValidator certificateValidator)
            : base(database, replicationService, issueService, secureDataService, databaseMonitor)
        {
            _Store = store;
            _CertificateValidator = certificateValidator ?? throw new ArgumentNullException(nameof(certificateValidator));
        }

        /// <summary>Adds multiple certificates at once.</summary>
        /// <param name="certificates">The certificates.</param>
        /// <param name="replicateCertificate">False to prevent certificate replication.</param>
        /// <returns>List of references to inserted or updated certificates</returns>
        public sealed override IEnumerable<X509Certificate2> Add(IEnumerable<X509Certificate2> certificates, bool replicateCertificate)
        {
            // The list is materialized so the base operation runs exactly once before it is
            // mirrored into the in-memory store.
            List<X509Certificate2> insertedCertificates = base.Add(certificates, replicateCertificate).ToList();

            if (insertedCertificates.Any())
            {
                // The chain cache is cleared after every change, because cached chains could
                // otherwise still use trust anchors that were removed or miss ones that were
                // added.
                _Store.AddRange(insertedCertificates);
                _CertificateValidator.ClearChainCache();
            }

            return insertedCertificates;
        }


        /// <summary>
        /// Removes the certificates with the specified thumbprint and the given store id from database.
        /// This method doesn't check if the given certificate is still in use or not.
        /// </summary>
        /// <param name="certificateThumbprints">A list of thumbprints of the certificates to be deleted.</param>
        /// <param name="replicateEntries">Should the changes be replicated or not. The default is true.
        ///     In replication mode the service account has to have the DomainAdmins membership in Active Directory</param>
        /// <returns>A list of removed certificate thumbprints</returns>
        public sealed override IEnumerable<string> Remove(IEnumerable<string> certificateThumbprints, bool replicateEntries)
        {
            // Only thumbprints that were actually removed from the database are removed from the
            // in-memory store.
            List<string> removedCertificates = base.Remove(certificateThumbprints, replicateEntries).ToList();

            if (removedCertificates.Any())
            {
                _Store.RemoveRange(removedCertificates);
                _CertificateValidator.ClearChainCache();
            }

            return removedCertificates;
        }

        /// <summary>
        /// Load all unloaded certificates from database and add them to the chain engine.
        /// </summary>
        protected override sealed void LoadCertificatesFromDatabase(CertificateDbContext context)
        {
            // The database load must finish first, so Certificates holds the loaded entries before
            // they are pushed into the engine.
            base.LoadCertificatesFromDatabase(context);
            // All current certificates are added, not only newly loaded ones, so the store must
            // tolerate certificates that are already present.
            _Store.AddRange(Certificates.Select(e => e.Certificate));
            _CertificateValidator.ClearChainCache();
        }
    }
}
