/*
 * Replication message announcing a changed active signing key; it is always bound to
 * KeyStoreId.Signing, so callers pass only the address, optional thumbprint and key type.
 */
using JetBrains.Annotations;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [System.Serializable]
    public sealed class ActiveSigningKeyChangedReplicationArtefact : ActiveKeyChangedReplicationArtefact
    {
        public ActiveSigningKeyChangedReplicationArtefact(
            [NotNull] EmailAddress address,
            [CanBeNull] string thumbprint,
            KeyType keyType) : base(address, thumbprint, keyType, KeyStoreId.Signing)
        {
        }
    }
}
