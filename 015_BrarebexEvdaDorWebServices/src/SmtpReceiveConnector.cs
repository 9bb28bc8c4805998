using System;
using System.Collections.Generic;
using System.Net;

using Brarebex.Net;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Routes mails via smtp.
    /// </summary>
    [Serializable]
    public sealed class SmtpReceiveConnector : ReceiveConnector, IScopedConnector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpReceiveConnector"/> class.
        /// </summary>
        public SmtpReceiveConnector()
        {
            // Starts as a placeholder with load result NotFound, because the property must not be
            // null.
            ClientIdentityCertificate = new SerializedKeyEntry {LoadResult = CertificateLoadResult.NotFound};
            // Starts empty instead of null.
            AssociatedGatewayRoles = new List<string>();
        }

        /// <summary>
        /// Gets or sets the port on which the connector listens for traffic.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the IP address on which the connector listens for traffic.<br />
        /// Use IPAddress.Any to listen on all adapters.
        /// </summary>
        public IPAddress Address { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether connections from an ip address are blocked if
        /// the address issued a number of invalid recipient requests.
        /// </summary>
        public bool IsIPBlockingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="TimeSpan"/> for how long a blocked ip address stays blocked.
        /// </summary>
        public TimeSpan IPBlockDuration { get; set; }

        /// <summary>
        /// Gets or sets the tarpitting level of the receive connector.
        /// </summary>
        public TarpittingLevel Tarpitting { get; set; }

        /// <summary>
        /// Gets or sets certificate that will be used for client identification (client certificates).<br />
        /// Must not be <value>null</value> but may have the 
        /// <see cref="SerializedKeyEntry.LoadResult"/> <see cref="CertificateLoadResult.NotFound"/>.
        /// </summary>
        public SerializedKeyEntry ClientIdentityCertificate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the client identity has to be verified before accepting traffic.<br />
        /// Applies only if <see cref="ClientIdentityCertificate"/> is valid.
        /// </summary>
        public ClientIdentitySecurityRequirement ClientIdentitySecurityRequirement { get; set; }

        /// <summary>
        /// Gets or sets a list of roles that are associated with this receive connector.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }

        /// <summary>
        /// Gets or sets the hostname of the smtp connector to return to the client.<br />
        /// If <value>null</value> the servers hostname will be used.
        /// </summary>
        public string HostNameOverride { get; set; }

        /// <summary>
        /// Gets or sets the number of invalid recipients allowed before the connector considers the sender hostile and terminates the connection.
        /// </summary>
        public int MaxInvalidRecipients { get; set; }
    }
}
