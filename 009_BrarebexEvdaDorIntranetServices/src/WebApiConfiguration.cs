namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// General settings for the WebApi of the Management Service
    /// </summary>
    public class WebApiConfiguration
    {
        /// <summary>
        /// Gets or sets the port the web api should be reachable at.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the thumbprint of the signing certificate used for TLS encrypted connections.
        /// </summary>
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the URL pointing to the default documents.
        /// </summary>
        public string Root { get; set; }

        /// <summary>
        /// Gets or sets the host header of the web api.
        /// </summary>
        public string HostHeader { get; set; }
    }
}
