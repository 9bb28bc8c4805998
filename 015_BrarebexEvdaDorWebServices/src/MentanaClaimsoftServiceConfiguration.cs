using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Configures settings for the MentanaClaimsoft EGVP interface.
    /// </summary>
    [Serializable]
    public class MentanaClaimsoftServiceConfiguration
    {
        /// <summary>
        /// Gets or sets the url of the MentanaClaimsoft webservices.
        /// </summary>
        public Uri ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the username used to authenticate this EvdaDor installation agains MentanaClaimsoft.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password used to authenticate this EvdaDor installation agains MentanaClaimsoft.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the number of associated mailboxes with the MentanaClaimsoft account.<br />
        /// May be set to <value>null</value> if the number of associated mailboxes could not be obtained.
        /// </summary>
        public int? AssociatedMailboxCount { get; set; }
    }
}
