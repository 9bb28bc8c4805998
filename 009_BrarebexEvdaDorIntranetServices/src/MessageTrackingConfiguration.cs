namespace Brarebex.EvdaDor.IntranetServices
{
    using System;

    /// <summary>
    /// Every value starts at its default: the flags are false, the durations are TimeSpan.Zero,
    /// SummaryCleanupBatchSize is 0 and RewrittenUrlsRetentionDuration is null. The maxima named
    /// below are not checked in this class. CleanupTime and CleanupTimeEnds mark the start and end
    /// of the cleanup run: 01:00:00 and 05:00:00 describe a four-hour window.
    /// </summary>
    [Serializable]
    public sealed class MessageTrackingConfiguration
    {
        /// <summary>
        /// Enable or disable message tracking at all.
        /// </summary>
        public bool IsMessageTrackingEnabled { get; set; }

        /// <summary>
        /// Enable or disable the storage of subject lines for processed messages. This does not affect the logging in the log
        /// files on the gateway role server.
        /// </summary>
        public bool AreSubjectsRecorded { get; set; }

        /// <summary>
        /// True to track a message that contains addresses that do not conform to RFC specifications.
        /// This setting has no effect when subject lines are stored or logged.
        /// </summary>
        public bool TrackInvalidSenderAndRecipients { get; set; }

        /// <summary>
        /// Gets or sets the time to keep message tracking data in the database. Data that is older will be deleted.
        /// </summary>
        public TimeSpan MessageTrackRetentionDuration { get; set; }

        /// <summary>
        /// Gets or sets the time to keep detailed data for message tracking in the database. Max is 90 days. Data that is older will be deleted.
        /// </summary>
        public TimeSpan MessageTrackDetailsRetentionDuration { get; set; }

        /// <summary>
        /// Gets or sets the time to keep statistic data in the database. Max is 730 days (2 years). Data that is older will be deleted.
        /// </summary>
        public TimeSpan StatisticDataRetentionDuration { get; set; }

        /// <summary>
        /// Gets or sets the time to store rewritten urls in the database. Max is 90 days. Data that is older will be deleted.
        /// If null the data will not be deleted.
        /// </summary>
        public TimeSpan? RewrittenUrlsRetentionDuration { get; set; }

        /// <summary>
        /// Gets or sets the number of rows that will be deleted at once.
        /// </summary>
        public int SummaryCleanupBatchSize { get; set; }

        /// <summary>
        /// Gets or sets whether or not all visits including the gateway role servers are stored.
        /// </summary>
        public bool StoreAllUrlSafeguardVisits { get; set; }

        /// <summary>
        /// Gets or sets the start time when to start the cleanup process
        /// </summary>
        public TimeSpan CleanupTime { get; set; }

        /// <summary>
        /// Gets or sets the time when to stop the cleanup process
        /// </summary>
        public TimeSpan CleanupTimeEnds { get; set; }
    }
}
