using System;

namespace Brarebex.EvdaDor.ConnectedServices
{
    /// <summary>
    /// The connection to a DigiSeal server that signs documents.
    /// </summary>
    [Serializable]
    public class DigiSealConnectionInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether the DigiSeal service is used.
        /// </summary>
        public bool IsEnabled { get; set; }

        public string ServerName { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate the gateway authenticates with at the server.
        /// </summary>
        public string ClientCertificateThumbprint { get; set; }
    }
}
