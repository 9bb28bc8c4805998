using System;
using System.Diagnostics;

namespace Brarebex.EvdaDor.Diagnostics
{
    /// <summary>
    /// An entry of the event log of a gateway role.
    /// </summary>
    [Serializable]
    public class EventLogEntry
    {
        public string Message { get; set; }

        public int EventId { get; set; }

        public EventLogEntryType EntryType { get; set; }

        public DateTime TimeGenerated { get; set; }

        /// <summary>
        /// Gets or sets the name of the event source that wrote the entry.
        /// </summary>
        public string Source { get; set; }
    }
}
