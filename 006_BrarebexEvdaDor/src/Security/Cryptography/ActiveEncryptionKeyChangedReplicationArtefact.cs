/*
 * Describes a replication message announcing that the active encryption key for an address has
 * changed; unlike the signing variant, the caller chooses the key store, and every argument goes
 * straight to the shared base.
 */
using JetBrains.Annotations;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [System.Serializable]
    public sealed class ActiveEncryptionKeyChangedReplicationArtefact : ActiveKeyChangedReplicationArtefact
    {
        public ActiveEncryptionKeyChangedReplicationArtefact(
            [NotNull] EmailAddress address,
            [CanBeNull] string thumbprint,
            KeyType keyType,
            KeyStoreId keyStoreId) : base(address, thumbprint, keyType, keyStoreId)
        {
        }
    }
}
