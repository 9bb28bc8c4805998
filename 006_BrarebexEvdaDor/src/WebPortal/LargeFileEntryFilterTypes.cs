using System;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Selects large files by their quarantine status.
    /// </summary>
    [Flags]
    public enum LargeFileEntryFilterTypes
    {
        None = 0,

        /// <summary>
        /// Files that were released for download.
        /// </summary>
        Released = 1,

        /// <summary>
        /// Files that are held in quarantine.
        /// </summary>
        Quarantined = 2,

        All = Released | Quarantined
    }
}
