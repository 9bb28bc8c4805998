using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The limits of the SMTP protocol that the gateway roles apply.
    /// </summary>
    [Serializable]
    public class SmtpProtocolSettings
    {
        /// <summary>
        /// Gets or sets the maximum size of a mail in bytes, or <see langword="null" /> for no limit.
        /// </summary>
        public long? MaximumMessageSize { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of recipients of a mail, or <see langword="null" /> for no limit.
        /// </summary>
        public int? MaximumRecipientsPerMessage { get; set; }

        /// <summary>
        /// Gets or sets the time after which an idle connection is closed.
        /// </summary>
        public TimeSpan ConnectionTimeout { get; set; }
    }
}
