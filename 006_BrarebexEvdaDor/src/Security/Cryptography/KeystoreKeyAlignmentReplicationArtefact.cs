/*
 * Base for replication messages carrying a list of KeyStatus entries, routed only to the
 * administrative console role; the constructor keeps the result of MaterializeIfRequired rather
 * than the caller's sequence as given.
 */
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [System.Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.AdministrativeConsole)]
    public abstract class KeystoreKeyAlignmentReplicationArtefact : ReplicationArtifact
    {
        public IEnumerable<KeyStatus> Status { get; private set; }

        protected KeystoreKeyAlignmentReplicationArtefact(IEnumerable<KeyStatus> status)
        {
            Status = status.MaterializeIfRequired();
        }
    }
}
