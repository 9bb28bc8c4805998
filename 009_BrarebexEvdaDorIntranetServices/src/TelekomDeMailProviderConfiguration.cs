using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The settings of a Telekom De-Mail provider account; the id of the account is passed
    /// beside it.
    /// </summary>
    [Serializable]
    public class TelekomDeMailProviderConfiguration
    {
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the gateway role that connects to the provider.
        /// </summary>
        public string AssociatedGatewayRole { get; set; }

        /// <summary>
        /// Gets or sets the URL of the service.
        /// </summary>
        public Uri ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate the gateway authenticates with.
        /// </summary>
        public string ClientCertificateThumbprint { get; set; }
    }
}
