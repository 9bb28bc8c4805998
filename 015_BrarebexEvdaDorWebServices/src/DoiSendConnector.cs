using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.MailRouting;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes mail delivery via DoiConnect.
    /// </summary>
    [Serializable]
    public sealed class DoiSendConnector : SendConnector, IScopedConnector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoiSendConnector"/> class.
        /// </summary>
        public DoiSendConnector()
        {
            // Starts empty instead of null; the property may still be set to null later.
            AssociatedGatewayRoles = new List<string>();
        }

        /// <summary>
        /// Gets or sets the source url for the DoiMailerTable.
        /// </summary>
        public Uri MailerTableSourceUrl { get; set; }

        /// <summary>
        /// Gets or sets the username for the Service access.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for the Service access.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the last successful synchronization.<br />
        /// Is <b>null</b> if no prior synchronization could complete sucessfully.
        /// </summary>
        public DateTime? LastSuccessfulSynchronization { get; set; }

        /// <summary>
        /// Gets or sets the doi smarthost.
        /// Is <b>null</b> if doi smarthost is not used.
        /// </summary>
        public string DoiSmartHost { get; set; }

        /// <summary>
        /// Gets or sets whether the doi smarthost is always used, even when the sender mailserver could be evaluated.
        /// Is ignored if DoiSmarthost is not set.
        /// </summary>
        public bool AlwaysUseDoiSmarthost { get; set; }

        /// <summary>
        /// Gets or sets the behaviour for handling invalid senders.
        /// </summary>
        public DoiInvalidSenderBehaviour InvalidSenderBehaviour { get; set; }

        /// <summary>
        /// Gets or sets a list of roles that are associated with this send connector.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }
    }
}
