/*
 * Database-backed store for root certificates. It passes the validator's chain engine collection
 * of trusted roots to the base class as its in-memory store. As a result, every certificate
 * loaded, added or removed through the database is mirrored into that trust list, and the chain
 * cache is cleared. The validator is dereferenced here to reach the chain engine.
 */
using System;

using JetBrains.Annotations;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// A certificate store implementation using the certificate database with in memory x509 store.
    /// </summary>
    internal sealed class DatabaseRootCertificateStore : DatabaseCertificateStoreWithChainRelation
    {
        public DatabaseRootCertificateStore(
            [NotNull] IDatabaseService database,
            [NotNull] IReplicationService replicationService,
            [NotNull] IIssueService issueService,
            [NotNull] ISecureDataService secureDataService,
            [NotNull] Lazy<IDatabaseMonitor> databaseMonitor,
            [NotNull] ICertificateValidator certificateValidator)
            : base(certificateValidator.ChainEngine.TrustedRootCertificates, database, replicationService, issueService, secureDataService, databaseMonitor, certificateValidator)
        {
        }
    }
}
