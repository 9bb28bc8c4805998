using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Contains settings for the handling of all mails on hold or encrypted.
    /// </summary>
    [Serializable]
    public class MailsOnHoldConfiguration
    {
        /// <summary>
        /// Gets or sets the retention period for the automatic encryption of mails with personal certificates without retrieves confirmations.
        /// </summary>
        public TimeSpan RetentionPeriodForAutoEncryptionMails { get; set; }
    }
}
