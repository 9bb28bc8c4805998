using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes mail delivery via De-Mail.
    /// </summary>
    [Serializable]
    public abstract class DeMailSendConnector : SendConnector
    {
        /// <summary>
        /// Gets or sets a list of strings describing owned e-Mail domains that are allowed to send mails.
        /// </summary>
        /// <remarks>
        /// Must not be <value>null</value>.
        /// </remarks>
        /// <value>
        /// The associated owned domains.
        /// </value>
        public IList<string> AssociatedOwnedDomains { get; set; }
    }
}
