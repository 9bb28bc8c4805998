using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Replaces a PGP key (with its changed identities) in a store on the receiving roles.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorFrontend | ReplicationTargetRoles.EvdaDorIntranetRole | ReplicationTargetRoles.EvdaDorGateway)]
    public class UpdatePgpKeyReplicationArtifact : SetPgpKeyReplicationArtifact
    {
        public UpdatePgpKeyReplicationArtifact([NotNull] IPgpKey key, CertificateStoreId storeId)
            : base(key, storeId)
        {
        }
    }
}
