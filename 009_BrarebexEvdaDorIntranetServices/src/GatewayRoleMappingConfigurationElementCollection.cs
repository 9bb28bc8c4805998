using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a collection of gateway role to intranet role mappings.
	/// </summary>
	[ConfigurationCollection(typeof(GatewayRoleMappingConfigurationElement), AddItemName = "mapTo")]
	public class GatewayRoleMappingConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<GatewayRoleMappingConfigurationElement, string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GatewayRoleMappingConfigurationElementCollection"/> class.
		/// </summary>
		public GatewayRoleMappingConfigurationElementCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GatewayRoleMappingConfigurationElementCollection"/> class containing all elements from the provided list.
		/// </summary>
		/// <param name="items">The elements contained in this collection.</param>
		public GatewayRoleMappingConfigurationElementCollection(IEnumerable<GatewayRoleMappingConfigurationElement> items) : base(items)
		{
		}

		/// <summary>
		/// Gets or sets the attribute that contains the name of the connector.
		/// </summary>
		/// <value>The connector name.</value>
		[ConfigurationProperty("connector", IsKey=true, IsRequired=true)]
		public string Connector
		{
			// Required key attribute; the outer ConnectorToGatewayRoleMappingCollection keys on
			// it.
			get { return (string)this["connector"]; }
			set { this["connector"] = value; }
		}

		/// <summary>
		/// Gets gateway role mapping element key.
		/// </summary>
		/// <param name="element">The gateway role mapping element.</param>
		/// <returns>The gateway role name.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		protected override object GetElementKey([NotNull] GatewayRoleMappingConfigurationElement element)
		{
			if (element == null)
			{
				throw new System.ArgumentNullException(nameof(element));
			}

			// Keyed by role, so mapping a connector twice to the same role collides.
			return element.Role;
		}
	}
}
