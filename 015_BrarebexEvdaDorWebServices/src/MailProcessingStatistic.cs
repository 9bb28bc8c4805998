using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Contains statisical information about a mail processing type.
    /// </summary>
    [Serializable]
    public class MailProcessingStatistic
    {
        /// <summary>
        /// Gets or sets the number of mails that were processed in the last minute.
        /// </summary>
        public int LastMinute { get; set; }

        /// <summary>
        /// Gets or sets the number of mails that were processed in the last hour.
        /// </summary>
        public int LastHour { get; set; }

        /// <summary>
        /// Returns a string representing the current instance.
        /// </summary>
        /// <returns>The string representation of this instance.</returns>
        public override string ToString()
        {
            // For example 3 and 120 give "Last minute: 3; Last hour: 120".
            return string.Format("Last minute: {0}; Last hour: {1}", LastMinute, LastHour);
        }
    }
}
