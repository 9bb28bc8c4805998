using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Removes a certificate or PGP key from a store on the receiving roles.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorFrontend | ReplicationTargetRoles.EvdaDorIntranetRole | ReplicationTargetRoles.EvdaDorGateway)]
    public class RemoveCertificateReplicationArtifact : CertificateReplicationArtifact
    {
        public RemoveCertificateReplicationArtifact(string certificateThumbprint, CertificateStoreId storeId)
            : base(storeId)
        {
            CertificateThumbprint = certificateThumbprint ?? throw new ArgumentNullException(nameof(certificateThumbprint));
        }

        /// <summary>
        /// Gets the thumbprint of the certificate or the footprint of the key.
        /// </summary>
        public string CertificateThumbprint { get; private set; }
    }
}
