using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Represents an single EmailAddress and messagesent for a license report.
    /// </summary>
    [Serializable]
    public class Licensee
    {
        /// <summary>
        /// Gets or sets the EmailAddress.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the number of mails sent.
        /// </summary>
        public int MailSent { get; set; }

        /// <summary>
        /// Initializes a new empty instance of the <see cref="Licensee"/> class.
        /// </summary>
        public Licensee()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Licensee"/> class.
        /// </summary>
        /// <param name="emailAddress">The email address of the licensee.</param>
        /// <param name="mailSent">The mail sent to be considered for billing.</param>
        public Licensee(string emailAddress, int mailSent)
        {
            EmailAddress = emailAddress;
            MailSent = mailSent;
        }

        #region Overrides
        /// <summary>
        /// Creates a <see cref="T:System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(@"{0} ({1})", EmailAddress, MailSent);
        }

        #endregion
    }

    /// <summary>
    /// Represents a license report.
    /// </summary>
    [Serializable]
    public class LicenseReport
    {
        /// <summary>
        /// Gets or sets the anti spam users.
        /// </summary>    
        public IList<Licensee> AntiSpamUsers { get; set; }

        /// <summary>
        /// Gets or sets the cryptography users.
        /// </summary>
        public IList<Licensee> CryptographyUser { get; set; }

        /// <summary>
        /// Gets or sets the start date of the licensereport.
        /// </summary> 
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the endt date of the licensereport.
        /// </summary> 
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the sent mail theshold for cryptography user.
        /// </summary> 
        public int SentMailThreshold { get; set; }

        /// <summary>
        /// Gets or sets the datetime of the first mail in report.
        /// </summary> 
        public DateTime DateOfFirstMailInReport { get; set; }

        /// <summary>
        /// Gets or sets the datetime of the first signed mail in report.
        /// </summary> 
        public DateTime DateOfFirstSignedMailInReport { get; set; }
    }
}
