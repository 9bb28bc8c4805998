namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Configuration how the DNS queries should be done.
    /// </summary>
    public class DnsConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the DnsConfiguration class.
        /// </summary>
        public DnsConfiguration()
        {

        }

        /// <summary>
        /// Initializes a new instance of the DnsConfiguration class.
        /// </summary>
        /// <param name="server">This defines the DNS Server that should be used 
        /// for all DNS queries.</param>
        public DnsConfiguration(DnsServerConfiguration server = null)
        {
            // Accepts either subclass: WindowsDnsServerConfiguration or
            // CustomDnsServerConfiguration with explicit servers.
            Server = server;
        }

        /// <summary>
        /// Gets or sets this defines the DNS Server that should be used 
        /// for all DNS queries.
        /// </summary>
        [JsonProperty(PropertyName = "server")]
        public DnsServerConfiguration Server { get; set; }

    }
}
