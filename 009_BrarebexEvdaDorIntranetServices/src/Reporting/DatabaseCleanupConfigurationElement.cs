using System;
using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Allows access to the database cleanup settings.
    /// </summary>
    public sealed class DatabaseCleanupConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets a value indicating how old messages will be deleted from the database.
        /// </summary>
        [ConfigurationProperty(@"messageTrackRetentionDuration", DefaultValue = @"30.00:00:00", IsRequired = false)]
        public TimeSpan MessageTrackRetentionDuration
        {
            get
            {
                return (TimeSpan)base[@"messageTrackRetentionDuration"];
            }
            set
            {
                base[@"messageTrackRetentionDuration"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how old URLs will be deleted from the database.
        /// </summary>
        /// <value>
        /// The rewritten URLs retention duration.
        /// </value>
        [ConfigurationProperty(@"rewrittenUrlsRetentionDuration", IsRequired = false)]
        public TimeSpan? RewrittenUrlsRetentionDuration
        {
            get
            {
                return (TimeSpan?)base[@"rewrittenUrlsRetentionDuration"];
            }
            set
            {
                base[@"rewrittenUrlsRetentionDuration"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how old message details will be deleted from the database.
        /// </summary>
        [ConfigurationProperty(@"messageTrackDetailsRetentionDuration", DefaultValue = @"10.00:00:00", IsRequired = false)]
        public TimeSpan MessageTrackDetailsRetentionDuration
        {
            get
            {
                return (TimeSpan)base[@"messageTrackDetailsRetentionDuration"];
            }
            set
            {
                base[@"messageTrackDetailsRetentionDuration"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how old statistics will be deleted from the database.
        /// </summary>
        [ConfigurationProperty(@"statisticDataRetentionDuration", DefaultValue = @"365.00:00:00", IsRequired = false)]
        public TimeSpan StatisticDataRetentionDuration
        {
            get
            {
                return (TimeSpan)base[@"statisticDataRetentionDuration"];
            }
            set
            {
                base[@"statisticDataRetentionDuration"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="TimeSpan"/> when the database cleanup should start.
        /// </summary>
        [ConfigurationProperty(@"cleanupTime", DefaultValue = @"20:00:00", IsRequired = false)]
        public TimeSpan CleanupTime
        {
            get
            {
                return (TimeSpan)base[@"cleanupTime"];
            }
            set
            {
                base[@"cleanupTime"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="TimeSpan"/> when the database cleanup should end.
        /// </summary>
        [ConfigurationProperty(@"cleanupTimeEnds", DefaultValue = @"05:00:00", IsRequired = false)]
        public TimeSpan CleanupTimeEnds
        {
            get
            {
                return (TimeSpan)base[@"cleanupTimeEnds"];
            }
            set
            {
                base[@"cleanupTimeEnds"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="int"/> for the maximum number of summary rows removed in one query
        /// </summary>
        [ConfigurationProperty(@"summaryCleanupBatchSize", DefaultValue = 1024, IsRequired = false)]
        public int SummaryCleanupBatchSize
        {
            get
            {
                return (int)base[@"summaryCleanupBatchSize"];
            }
            set
            {
                base[@"summaryCleanupBatchSize"] = value;
            }
        }
    }
}
