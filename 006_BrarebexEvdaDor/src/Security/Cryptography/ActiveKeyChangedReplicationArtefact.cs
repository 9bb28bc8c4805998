/*
 * Shared base for the active-key-changed replication messages; it adds the key type to the
 * address, thumbprint and key store that KeyStoreKeyReplicationArtefact keeps and checks.
 */
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [System.Serializable]
    public abstract class ActiveKeyChangedReplicationArtefact : KeyStoreKeyReplicationArtefact
    {
        protected ActiveKeyChangedReplicationArtefact(EmailAddress address, string thumbprint, KeyType keyType, KeyStoreId keyStoreId) : base(address, thumbprint, keyStoreId)
        {
            KeyType = keyType;
        }

        public KeyType KeyType { get; private set; }
    }
}
