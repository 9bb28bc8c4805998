using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The base of the artifacts that carry a change of a certificate store to the other roles.
    /// </summary>
    [Serializable]
    public abstract class CertificateReplicationArtifact : ReplicationArtifact
    {
        protected CertificateReplicationArtifact(CertificateStoreId storeId)
        {
            StoreId = storeId;
        }

        /// <summary>
        /// Gets the store the change applies to.
        /// </summary>
        public CertificateStoreId StoreId { get; private set; }
    }
}
