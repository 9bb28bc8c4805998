/*
 * Base for replication messages about one key of one key store, routed to both the network
 * interface and the administrative console roles; the constructor validates the store id and
 * address before storing anything.
 */
using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [System.Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorNetworkInterface | ReplicationTargetRoles.AdministrativeConsole)]
    public abstract class KeyStoreKeyReplicationArtefact : ReplicationArtifact
    {
        public EmailAddress Address { get; private set; }

        public string Thumbprint { get; private set; }

        public KeyStoreId KeyStoreId { get; private set; }

        protected KeyStoreKeyReplicationArtefact([NotNull] EmailAddress address, [CanBeNull] string thumbprint, KeyStoreId keyStoreId)
        {
            // The store id is checked ahead of the address null check.
            Enum<KeyStoreId>.EnsureValueIsDefined(keyStoreId);

            Address = address ?? throw new ArgumentNullException(nameof(address));
            // The thumbprint may be null, unlike the address.
            Thumbprint = thumbprint;
            KeyStoreId = keyStoreId;
        }
    }
}
