using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A Telekom De-Mail provider account that a gateway role connects to.
    /// </summary>
    [Serializable]
    public class TelekomDeMailProvider
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the gateway role that connects to the provider.
        /// </summary>
        public string AssociatedGatewayRole { get; set; }
    }
}
