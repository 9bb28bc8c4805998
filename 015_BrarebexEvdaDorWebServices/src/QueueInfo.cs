using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Contains information about a send queue.
    /// </summary>
    [Serializable]
    public class QueueInfo
    {
        /// <summary>
        /// Gets or sets the name of the domain of the queue.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the queue processor is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the number of jobs in the queue.
        /// </summary>
        public int QueuedJobs { get; set; }

        /// <summary>
        /// Gets or sets the number of active queue jobs.
        /// </summary>
        public int ActiveJobs { get; set; }

        /// <summary>
        /// Gets or sets the size of the queue.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the last error.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Gets or sets the age of the oldest mail.
        /// </summary>
        public TimeSpan? AgeOfOldestMail { get; set; }
    }
}
