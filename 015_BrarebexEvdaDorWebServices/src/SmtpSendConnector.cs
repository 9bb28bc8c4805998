using System;
using System.Collections.Generic;
using System.Net;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// A delivery method that uses a concrete namespace like a mailbox or a domain as delivered documents.
    /// </summary>
    [Serializable]
    public sealed class SmtpSendConnector : SendConnector, IScopedConnector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Brarebex.EvdaDor.WebServices.SmtpSendConnector" /> class.
        /// </summary>
        public SmtpSendConnector()
        {
            // Starts empty instead of null.
            AssociatedGatewayRoles = new List<string>();
            // Starts with an empty HeaderMatches object whose Matches list is still null.
            HeaderMatches = new HeaderMatches();
        }

        /// <summary>
        /// Gets the list of servers.
        /// </summary>
        public List<Proxy.SmtpDispatcherConfiguration> Dispatchers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the target namespace should be treated as local.
        /// </summary>
        public bool IsLocalDelivery { get; set; }

        /// <summary>
        /// Gets or sets the different ruled DeliveryMethods
        /// </summary>
        public List<ConnectorNamespace> Namespaces { get; set; }

        /// <summary>
        /// Gets or sets the header matches of this send connector.
        /// </summary>
        public HeaderMatches HeaderMatches { get; set; }

        /// <summary>
        /// Gets or sets a list of roles that are associated with this send connector.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }

        /// <summary>
        /// Gets or sets the hostname of the smtp connector to override the hostname for debugging.<br />
        /// If <value>null</value> the servers hostname will be used.
        /// </summary>
        public string HostNameOverride { get; set; }

        /// <summary>
        /// Gets or sets the local IP address binding the smtp client.
        /// </summary>
        public IPAddress LocalIPAddressBinding { get; set; }
    }
}
