/*
 * Base for replication messages routed only to the network interface role, listing key statuses to
 * add or change and key identifiers to remove; the constructor passes both sequences through
 * MaterializeIfRequired before storing them.
 */
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [System.Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorNetworkInterface)]
    public abstract class KeystoreKeyUpdateReplicationArtefact : ReplicationArtifact
    {
        public IEnumerable<KeyStatus> Updates { get; }

        public IEnumerable<KeyIdentifier> Removals { get; }

        protected KeystoreKeyUpdateReplicationArtefact(IEnumerable<KeyStatus> updates, IEnumerable<KeyIdentifier> removals)
        {
            Updates = updates.MaterializeIfRequired();
            Removals = removals.MaterializeIfRequired();
        }
    }
}
