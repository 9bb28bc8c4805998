namespace Brarebex.EvdaDor.Replication
{
    /// <summary>
    /// Describes a scan job that wraps an email hash scan. Used to transmit email hashes to a scanning service.
    /// Contains some meta data describing the scan job itself: The ID is required to identify the scan job upon
    /// completion in the delayed replication artefact, the key is required to encrypt the hash (required for 360),
    /// and the indication whether to release the email (required for 360).
    /// </summary>
    public class ScanJob
    {
        /// <summary>
        /// Matches the scan job when the delayed replication artefact reports completion.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Key used to encrypt the hash before it is sent to the scanning service.
        /// </summary>
        public byte[] EncryptionKey { get; }

        public bool ReleaseAfterScan { get; }

        public ScanJob(string id, byte[] encryptionKey, bool releaseAfterScan)
        {
            Id = id;
            EncryptionKey = encryptionKey;
            ReleaseAfterScan = releaseAfterScan;
        }
    }
}
