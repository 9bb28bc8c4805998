using System;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Provides information about the mails sent or delivered per user and time.
    /// </summary>
    public class UserStatisticEntry
    {
        /// <summary>
        /// Gets or sets the recipients address.
        /// </summary>
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or sets the time of the mail.
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Gets or sets the messages sent by EvdaDor or received by a email address monitored by EvdaDor.
        /// </summary>
        public int MailsSent { get; set; }

        /// <summary>
        /// Gets or sets the messages sent by EvdaDor could not be distributed or the messages received from subscribers of this EvdaDor installation could not be delivered.
        /// </summary>
        public int MailsAccepted { get; set; }

        /// <summary>
        /// Gets or sets the messages blocked inbound and outbound by EvdaDor. For inbound messages it is counted per recipient.
        /// </summary>
        public int MailsRejected { get; set; }

        /// <summary>
        /// Gets or sets the volume of inbound mails.
        /// </summary>
        public long BytesReceived { get; set; }

        /// <summary>
        /// Gets or sets the volume of outbound mails.
        /// </summary>
        public long BytesSent { get; set; }

        /// <summary>
        /// Gets or sets the number of mails to the specific address. Because of the logic of the querying method this contains the value for all mails.
        /// </summary>
        public int InternalAddressCount { get; set; }
        #region Cryptography mails

        /// <summary>
        /// Gets or sets the messages that were signed by EvdaDor.
        /// </summary>
        public int SMimeMailsSigned { get; set; }

        /// <summary>
        /// Gets or sets the messages that were encrypted by EvdaDor.
        /// </summary>
        public int SMimeMailsEncrypted { get; set; }

        /// <summary>
        /// Gets or sets the messages that were validated as to signed.
        /// </summary>
        public int SMimeMailsValidated { get; set; }

        /// <summary>
        /// Gets or sets the messages that were decrypted by EvdaDor.
        /// </summary>
        public int SMimeMailsDecrypted { get; set; }

        /// <summary>
        /// Gets or sets the messages that were signed by EvdaDor.
        /// </summary>
        public int PgpMailsSigned { get; set; }

        /// <summary>
        /// Gets or sets the messages that were encrypted by EvdaDor.
        /// </summary>
        public int PgpMailsEncrypted { get; set; }

        /// <summary>
        /// Gets or sets the messages that were validated as to signed.
        /// </summary>
        public int PgpMailsValidated { get; set; }

        /// <summary>
        /// Gets or sets the messages that were decrypted by EvdaDor.
        /// </summary>
        public int PgpMailsDecrypted { get; set; }

        /// <summary>
        /// Gets or sets the E-mails requiring a reader-specific password sent by EvdaDor.
        /// </summary>
        public int PdfMailsSent { get; set; }
        #endregion
    }
}
