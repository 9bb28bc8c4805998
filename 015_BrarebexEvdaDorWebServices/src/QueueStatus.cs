using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents the state of a send queue for a domain.
    /// </summary>
    [Serializable]
    public class QueueStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueueStatus"/> class.
        /// </summary>
        public QueueStatus(string domain, bool isEnabled)
        {
            // Domain is not checked, so null is accepted.
            Domain = domain;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Gets or sets the domain of the send queue.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the send queue is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
