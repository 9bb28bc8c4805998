using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Management
{
    /// <summary>
    /// The utilization of the computer a gateway role runs on.
    /// </summary>
    [Serializable]
    public class ServerStatistics
    {
        public string MachineName { get; set; }

        /// <summary>
        /// Gets or sets the processor utilization in percent.
        /// </summary>
        public double CpuUtilization { get; set; }

        /// <summary>
        /// Gets or sets the used physical memory in bytes.
        /// </summary>
        public long UsedMemory { get; set; }

        /// <summary>
        /// Gets or sets the total physical memory in bytes.
        /// </summary>
        public long TotalMemory { get; set; }

        /// <summary>
        /// Gets or sets the free space of each monitored drive in bytes, by drive letter.
        /// </summary>
        public IDictionary<string, long> FreeDiskSpace { get; set; }

        public TimeSpan Uptime { get; set; }
    }
}
