/*
 * Replication message that carries one PGP key to the frontend, intranet and gateway roles. It
 * stores the public and private serialized forms, and the base keeps the target store.
 */
using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Adds a PGP key to a store on the receiving roles.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorFrontend | ReplicationTargetRoles.EvdaDorIntranetRole | ReplicationTargetRoles.EvdaDorGateway)]
    public class SetPgpKeyReplicationArtifact : CertificateReplicationArtifact
    {
        /// <summary>
        /// The store id goes to the base before the null check runs.
        /// </summary>
        public SetPgpKeyReplicationArtifact([NotNull] IPgpKey key, CertificateStoreId storeId)
            : base(storeId)
        {
            // A null key throws ArgumentNullException before any field is set.
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Only the byte arrays from the key are kept, not the key object. The arrays are kept
            // by reference, and a key without a private part leaves whatever the key returns.
            SerializedPublicKey = key.SerializedPublicKey;
            SerializedPrivateKey = key.SerializedPrivateKey;
        }

        public byte[] SerializedPublicKey { get; private set; }

        public byte[] SerializedPrivateKey { get; private set; }
    }
}
