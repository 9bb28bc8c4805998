/*
 * Adds a "connectors" collection, read from the element's property bag, to the inherited
 * connector-to-gateway-role mapping for send connectors.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Configuration;

    using Brarebex.EvdaDor.MailRouting;

    public class SendConnectorsConfigurationElement : ConnectorToGatewayRoleMappingConfigurationElement
    {
        [ConfigurationProperty("connectors")]
        public SendConnectorConfigurationElementCollection Connectors => (SendConnectorConfigurationElementCollection)this["connectors"];
    }
}
