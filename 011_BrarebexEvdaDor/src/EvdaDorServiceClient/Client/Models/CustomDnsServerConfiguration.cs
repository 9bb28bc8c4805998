namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Configuration how the DNS queries should be done.
    /// </summary>
    public class CustomDnsServerConfiguration : DnsServerConfiguration
    {
        /// <inheritdoc />
        public override string ToString()
        {
            return PrimaryServer + " and " + SecondaryServer;
        }

        /// <summary>
        /// Initializes a new instance of the CustomDnsServerConfiguration class.
        /// </summary>
        public CustomDnsServerConfiguration()
        {

        }

        /// <summary>
        /// Initializes a new instance of the CustomDnsServerConfiguration class.
        /// </summary>
        /// <param name="primaryServer">This is the primary DNS
        /// server</param>
        /// <param name="secondaryServer">This is the secondary DNS
        /// server</param>
        public CustomDnsServerConfiguration(string primaryServer = null, string secondaryServer = null)
        {
            // Both servers stay null when omitted. Nothing here checks that either value is a
            // valid address.
            PrimaryServer = primaryServer;
            SecondaryServer = secondaryServer;
        }

        /// <summary>
        /// Gets or sets this is the primary DNS server
        /// </summary>
        [JsonProperty(PropertyName = "primaryServer")]
        public string PrimaryServer { get; set; }

        /// <summary>
        /// Gets or sets this is the secondary DNS server
        /// </summary>
        [JsonProperty(PropertyName = "secondaryServer")]
        public string SecondaryServer { get; set; }

    }
}
