using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Tells the management service that a recipient downloaded a large file.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.ManagementService)]
    public class AnnounceLargeFileDownloadReplicationArtefact : ReplicationArtifact
    {
        public string FolderId { get; }

        /// <summary>
        /// The hash of the recipient's address, as in the download link.
        /// </summary>
        public string RecipientHash { get; }

        public DateTime Downloaded { get; }

        public AnnounceLargeFileDownloadReplicationArtefact(string folderId, string recipientHash, DateTime downloaded)
        {
            FolderId = folderId;
            RecipientHash = recipientHash;
            Downloaded = downloaded;
        }
    }
}
