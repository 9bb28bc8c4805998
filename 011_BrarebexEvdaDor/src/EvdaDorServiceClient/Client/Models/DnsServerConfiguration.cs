namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Configuration how the DNS queries should be done.
    /// </summary>
    public class DnsServerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the DnsServerConfiguration class.
        /// </summary>
        public DnsServerConfiguration()
        {

        }
    }
}
