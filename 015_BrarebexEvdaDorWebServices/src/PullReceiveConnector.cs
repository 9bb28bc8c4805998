using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Base class for connectors that download mail regularly from another server.
    /// </summary>
    [Serializable]
    public abstract class PullReceiveConnector : ReceiveConnector
    {
        /// <summary>
        /// Gets or sets the time period EvdaDor should wait between two download attempts.
        /// </summary>
        public TimeSpan DownloadInterval { get; set; }
    }
}
