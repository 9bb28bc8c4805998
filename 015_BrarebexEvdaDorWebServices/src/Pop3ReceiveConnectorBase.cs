using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.Collections.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Downloads mail via POP3.
    /// </summary>
    [Serializable]
    public abstract class Pop3ReceiveConnectorBase : PullReceiveConnector, IScopedConnector
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the url to connect to.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the port to connect to.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the fallback address used for the DNS and NDR address.<br />
        /// </summary>
        public EmailAddress FallbackAddress { get; set; }

        /// <summary>
        /// Gets or sets an value indicating whether received messages are deleted from the server.
        /// </summary>
        public bool DeleteMessagesFromServer { get; set; }

        /// <summary>
        /// Gets or sets the associated gateway role identifier.<br />
        /// This property is used to provide compatibility for IScopedConnector implementations that
        /// allow access to multiple gateways.
        /// </summary>
        public string AssociatedGatewayRole { get; set; }

        /// <summary>
        /// Gets or sets a list of roles that are associated with this receive connector.
        /// </summary>
        IList<string> IScopedConnector.AssociatedGatewayRoles
        {
            // The interface view wraps the single role in a one-element list, which holds null
            // when no role is set; changes to that list are not stored.
            get { return new List<string> { AssociatedGatewayRole }; }
            // Only the first role is kept; a null or empty list clears the role.
            set { AssociatedGatewayRole = value.IsNullOrEmpty() ? null : value.First(); }
        }
        #endregion
    }
}
