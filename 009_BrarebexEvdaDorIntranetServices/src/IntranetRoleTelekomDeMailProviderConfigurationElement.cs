using System.Configuration;

using Brarebex.EvdaDor.MailRouting;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A Telekom De-Mail account as the intranet role keeps it: with the gateway role that
    /// connects to the service.
    /// </summary>
    public sealed class IntranetRoleTelekomDeMailProviderConfigurationElement : TelekomDeMailProviderConfigurationElement
    {
        /// <summary>
        /// Gets or sets the id of the gateway role that connects to the service.
        /// </summary>
        [ConfigurationProperty("associatedGatewayRole")]
        public string AssociatedGatewayRole
        {
            get { return (string)this["associatedGatewayRole"]; }
            set { this["associatedGatewayRole"] = value; }
        }
    }
}
