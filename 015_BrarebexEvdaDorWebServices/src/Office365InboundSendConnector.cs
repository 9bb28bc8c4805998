using System;
using System.Collections.Generic;

using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Sends inbound mails to Office 365.
    /// </summary>
    [Serializable]
    public sealed class Office365InboundSendConnector : SendConnector, IScopedConnector
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="Office365InboundSendConnector" /> class.
        /// </summary>
        public Office365InboundSendConnector()
        {
            // Fixed id and name for the Office 365 connector, so every instance describes the same
            // connector.
            Id = "Office365";
            Name = "Office 365";
            // Cost 0 is the lowest possible non-negative cost, so when several connectors can
            // deliver a domain this one is preferred.
            Cost = 0;
            // Starts with an empty role list instead of null.
            AssociatedGatewayRoles = new List<string>();
        }
        #endregion

        #region Public access

        /// <summary>
        /// Gets or sets a list of opaque identifiers that describe Gateway roles.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }

        /// <summary>
        /// Gets or sets the expected signature of the partner's tls certificate.
        /// </summary>
        public string TlsCertificatePin { get; set; }

        /// <summary>
        /// Gets or sets the tls certificate that is presented to the initiating party.<br />
        /// </summary>
        public SerializedKeyEntry TlsCertificate { get; set; }

        #endregion
    }
}
