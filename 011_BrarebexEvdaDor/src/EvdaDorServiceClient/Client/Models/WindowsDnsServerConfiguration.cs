namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Configuration how the DNS queries should be done.
    /// </summary>
    public class WindowsDnsServerConfiguration : DnsServerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the WindowsDnsServerConfiguration class.
        /// </summary>
        public WindowsDnsServerConfiguration()
        {

        }

        /// <inheritdoc />
        public override string ToString()
        {
            // A fixed label, because this variant carries no server fields of its own.
            return "Use Windows settings";
        }
    }
}
