using System;
using System.Collections.Generic;

using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Receives mails via AS2 from trusted partners.
    /// </summary>
    [Serializable]
    public class As2ReceiveConnector : ReceiveConnector, IScopedConnector
    {
        /// <summary>
        /// Gets or sets the recipient of all mails for this organization
        /// </summary>
        public EmailAddress Recipient { get; set; }

        /// <summary>
        /// Gets or sets the certificate from this organization used to
        /// sign incoming and outgoing mails.
        /// </summary>
        public SerializedKeyEntry SignatureCertificate { get; set; }

        /// <summary>
        /// Gets or sets the certificate from partner organization used 
        /// to verify the mails sent from them.
        /// </summary>
        public SerializedKeyEntry ExpectedPartnerCertificate { get; set; }

        /// <summary>
        /// List of associated gateways where the as2 receive connector is available.<br />
        /// May be null if the receive connector is available on all gateways.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }

        /// <summary>
        /// Gets or sets the own as2 id.
        /// </summary>
        public string OwnId { get; set; }

        /// <summary>
        /// Gets or sets the parter as2 id. The Adress must be used in a send connector as well.
        /// </summary>
        public string PartnerId { get; set; }
    }
}
