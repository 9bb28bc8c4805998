namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// The state of a stored file.
    /// </summary>
    public enum LargeFileStatus
    {
        /// <summary>
        /// The upload has not finished yet.
        /// </summary>
        Uploading = 0,

        /// <summary>
        /// The file is complete (or, with a remote Web Portal URL, reserved for synchronisation from that role).
        /// </summary>
        Ok = 1,
    }
}
