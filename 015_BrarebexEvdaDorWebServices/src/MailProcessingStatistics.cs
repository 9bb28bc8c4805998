using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Encapsulates statistical information about all mail processing types.
    /// </summary>
    [Serializable]
    public class MailProcessingStatistics
    {
        #region Public Properties

        /// <summary>
        /// Gets a set of <see cref="MailProcessingStatistic"/> that describes how mails were blocked by the service.
        /// </summary>
        public MailProcessingStatistic BlockedMails { get; set; }

        /// <summary>
        /// Gets a set of <see cref="MailProcessingStatistic"/> that describes how mails where accepted by the service.
        /// </summary>
        public MailProcessingStatistic AcceptedMails { get; set; }

        /// <summary>
        /// Gets a set of <see cref="MailProcessingStatistic"/> that describes how connections were blocked by the service.<br />
        /// </summary>
        public MailProcessingStatistic BlockedConnections { get; set; }

        /// <summary>
        /// Gets a set of <see cref="MailProcessingStatistic"/> that describes how connections where accepted by the service.<br />
        /// </summary>
        public MailProcessingStatistic AcceptedConnections { get; set; }

        /// <summary>
        /// Gets the timespan of the service uptime.<br />
        /// Incrementing values indicate that there where no service restarts.
        /// </summary>
        public TimeSpan ServiceUptime { get; set; }

        #endregion
    }
}
