using System;
using System.Collections.Generic;
using System.Net;

using Brarebex.Net;
using Brarebex.EvdaDor.MailsOnHold;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes a mail that is queued for another approval method.
    /// </summary>
    [Serializable]
    public class MailOnHold
    {
        /// <summary>
        /// Gets or sets the status of the mail on hold.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the id of a mail on hold.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the date and time the mail was received.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the list of associated files.
        /// </summary>
        public IList<string> AssociatedFiles { get; set; }

        /// <summary>
        /// Gets or sets the sender of the mail.
        /// </summary>
        public EmailAddress Sender { get; set; }

        /// <summary>
        /// Gets or sets the recipient of the mail.
        /// </summary>
        public EmailAddress Recipient { get; set; }

        /// <summary>
        /// Gets or sets the error message the occured while evaluating the mail.
        /// </summary>
        public string FailureReason { get; set; }

        /// <summary>
        /// Gets or sets the mail subject .
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the IP used to send the mail.
        /// </summary>
        public IPAddress SenderHost { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        public FailedMailProcessCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the expiration date.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
    }
}
