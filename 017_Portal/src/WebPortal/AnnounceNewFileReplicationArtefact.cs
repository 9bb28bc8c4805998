using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Tells the other web portal roles about a file uploaded through the Outlook add-in, so they
    /// can serve and synchronize it.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class AnnounceNewFileReplicationArtefact : ReplicationArtifact
    {
        public AnnounceNewFileReplicationArtefact(string id, string fileName, long size, bool isInQuarantine, bool sendClientNotification, DateTime? autoApproveAt, string mimeType, byte[] encryptionKey, bool malwareScanFinished)
        {
            Id = id;
            FileName = fileName;
            Size = size;
            IsInQuarantine = isInQuarantine;
            SendClientNotification = sendClientNotification;
            AutoApproveAt = autoApproveAt;
            MimeType = mimeType;
            EncryptionKey = encryptionKey;
            MalwareScanFinished = malwareScanFinished;
        }

        /// <summary>
        /// Gets the storage id of the file.
        /// </summary>
        public string Id { get; }

        public string FileName { get; }

        public long Size { get; }

        public bool IsInQuarantine { get; }

        /// <summary>
        /// Gets whether the administrators are told about the quarantined file.
        /// </summary>
        public bool SendClientNotification { get; }

        /// <summary>
        /// Gets when the quarantined file is approved without an administrator, or <c>null</c>.
        /// </summary>
        public DateTime? AutoApproveAt { get; }

        public string MimeType { get; }

        /// <summary>
        /// Gets the file's key, or <c>null</c> when the keys of quarantined files are not to be stored.
        /// </summary>
        public byte[] EncryptionKey { get; }

        public bool MalwareScanFinished { get; }
    }
}
