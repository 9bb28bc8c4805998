/*
 * Adds a "connectors" collection, read from the element's property bag, to the inherited
 * connector-to-gateway-role mapping for receive connectors.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Configuration;

    using Brarebex.EvdaDor.MailRouting;

    public class ReceiveConnectorsConfigurationElement : ConnectorToGatewayRoleMappingConfigurationElement
    {
        [ConfigurationProperty("connectors")]
        public ReceiveConnectorConfigurationElementCollection Connectors => (ReceiveConnectorConfigurationElementCollection)this["connectors"];
    }
}
