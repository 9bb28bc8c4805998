using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents settings for connector to gateway role mapping configurations.
	/// </summary>
	public class ConnectorToGatewayRoleMappingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets the connector to gateway role mapping.
		/// </summary>
		[ConfigurationProperty("gatewayRoleMapping")]
		public ConnectorToGatewayRoleMappingCollection GatewayRoleMapping
		{
			// Each "connector" item is itself a collection of mapTo role entries.
			get { return (ConnectorToGatewayRoleMappingCollection)this["gatewayRoleMapping"]; }
		}
	}
}
