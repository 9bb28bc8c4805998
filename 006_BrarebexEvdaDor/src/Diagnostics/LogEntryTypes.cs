using System;

namespace Brarebex.EvdaDor.Diagnostics
{
    /// <summary>
    /// The levels of event log entries to read.
    /// </summary>
    [Flags]
    public enum LogEntryTypes
    {
        None = 0,

        Information = 1,

        Warning = 2,

        Error = 4,

        All = Information | Warning | Error
    }
}
