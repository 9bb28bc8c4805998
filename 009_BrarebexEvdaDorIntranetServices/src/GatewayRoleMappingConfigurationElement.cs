using System.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents instances of connector role mappings that can be stored in a configuration file.
	/// </summary>
	public class GatewayRoleMappingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the target role.
		/// </summary>
		/// <value>The target role.</value>
		[ConfigurationProperty("role")]
		public string Role
		{
			// The target role name, also used as the key, so each role appears once per connector.
			get { return (string)this["role"]; }
			set { this["role"] = value; }
		}
	}
}
