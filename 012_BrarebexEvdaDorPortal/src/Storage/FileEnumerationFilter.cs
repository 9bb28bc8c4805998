namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// Selects the files that the storage service enumerates.
    /// </summary>
    public enum FileEnumerationFilter
    {
        /// <summary>
        /// Every file, including uploads in progress.
        /// </summary>
        All,

        /// <summary>
        /// Files whose content is complete.
        /// </summary>
        WithContent,

        /// <summary>
        /// Files older than the given lifetime.
        /// </summary>
        ExpiredFiles,
    }
}
