using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a collection of connector to gateway role mappings.
	/// </summary>
	[ConfigurationCollection(typeof(GatewayRoleMappingConfigurationElementCollection), AddItemName = "connector")]
	public class ConnectorToGatewayRoleMappingCollection : Brarebex.Configuration.ConfigurationElementCollection<GatewayRoleMappingConfigurationElementCollection, string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectorToGatewayRoleMappingCollection"/> class.
		/// </summary>
		public ConnectorToGatewayRoleMappingCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectorToGatewayRoleMappingCollection"/> class containing all elements from the provided list.
		/// </summary>
		/// <param name="items">The elements contained in this collection.</param>
		public ConnectorToGatewayRoleMappingCollection(IEnumerable<GatewayRoleMappingConfigurationElementCollection> items) : base(items)
		{
		}

		/// <summary>
		/// Gets the connector to gateway role mapping element key.
		/// </summary>
		/// <param name="element">The connector to gateway role mapping element.</param>
		/// <returns>The connector name.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="element"/> is <c>null</c>.</exception>
		protected override object GetElementKey([NotNull] GatewayRoleMappingConfigurationElementCollection element)
		{
			// Mappings are keyed by connector name, so each connector has at most one entry.
			if (element == null)
			{
				throw new System.ArgumentNullException(nameof(element));
			}

			return element.Connector;
		}
	}
}
