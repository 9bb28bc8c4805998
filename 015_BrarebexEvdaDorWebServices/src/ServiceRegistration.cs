namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The service is customer related and must have an authentication possibility.
    /// </summary>
    public class ServiceRegistration
    {
        /// <summary>
        /// Gets or sets the certificates that identifies the service as originated from the customers service instance (around the world).
        /// </summary>
        public byte[] ServiceCertificate { get; set; }

        /// <summary>
        /// Gets or sets the http-basic auth username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the http-basic auth password.
        /// </summary>
        public string Password { get; set; }
    }
}
