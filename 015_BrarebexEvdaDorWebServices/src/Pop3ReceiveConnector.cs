using System;

using Brarebex.Net;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Downloads mail from a POP3 server and handles it.
    /// </summary>
    [Serializable]
    public class Pop3ReceiveConnector : Pop3ReceiveConnectorBase
    {
        /// <summary>
        /// Gets or sets the authentication configuration.
        /// </summary>
        public NetworkAuthenticationConfiguration Authentication { get; set; }

        /// <summary>
        /// Defines which addresses should be allowed as recipients for downloaded mails.
        /// </summary>
        public Pop3RecipientAddressResolution AddressResolution { get; set; }
    }
}
