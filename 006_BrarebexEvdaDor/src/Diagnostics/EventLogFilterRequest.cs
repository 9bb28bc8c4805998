using System;

namespace Brarebex.EvdaDor.Diagnostics
{
    /// <summary>
    /// Selects a page of event log entries by their level.
    /// </summary>
    [Serializable]
    public class EventLogFilterRequest
    {
        public LogEntryTypes LogEntryTypes { get; set; }

        /// <summary>
        /// Gets or sets the number of entries to skip.
        /// </summary>
        public int RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of entries to return.
        /// </summary>
        public int RowCount { get; set; }
    }
}
