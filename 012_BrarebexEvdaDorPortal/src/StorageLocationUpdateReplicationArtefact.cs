using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// The storage location of the large files, sent to the web portal roles so each uses it.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class StorageLocationUpdateReplicationArtefact : ReplicationArtifact
    {
        public StorageLocationUpdateReplicationArtefact(StorageLocation storageLocation)
        {
            StorageLocation = storageLocation;
        }

        public StorageLocation StorageLocation { get; }
    }

    /// <summary>
    /// Asks the web portal roles to send their storage location.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class RequestStorageLocationUpdateReplicationArtefact : ReplicationArtifact
    {
    }
}
