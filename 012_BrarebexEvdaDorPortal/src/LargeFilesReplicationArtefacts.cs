using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Asks the web portal roles to remove the large files with these ids.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class RemoveLargeFilesReplicationArtefact : ReplicationArtifact
    {
        public RemoveLargeFilesReplicationArtefact(IEnumerable<string> fileIds)
        {
            FileIds = fileIds.MaterializeIfRequired();
        }

        public IEnumerable<string> FileIds { get; }
    }

    /// <summary>
    /// Asks the web portal roles to release the large files with these ids from quarantine.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class ReleaseLargeFilesFromQuarantineReplicationArtefact : ReplicationArtifact
    {
        public ReleaseLargeFilesFromQuarantineReplicationArtefact(IEnumerable<string> fileIds)
        {
            FileIds = fileIds.MaterializeIfRequired();
        }

        public IEnumerable<string> FileIds { get; }
    }
}
