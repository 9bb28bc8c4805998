namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// Why the content of a file is read.
    /// </summary>
    public enum StorageServiceRequestReason
    {
        /// <summary>
        /// A recipient downloads the file.
        /// </summary>
        Download,

        /// <summary>
        /// Another Web Portal role copies the stored container.
        /// </summary>
        Synchronization,

        /// <summary>
        /// A service of this installation reads the file, e.g. the malware scan.
        /// </summary>
        ClientCommunication,
    }
}
