using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a collection of allowed IP addresses for a gateway role.
	/// </summary>
	[ConfigurationCollection(typeof(IPAddressConfigurationElement), AddItemName = "gatewayRole")]
	public sealed class GatewayRoleIPAddressConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<IPAddressConfigurationElementCollection, string>
	{
		/// <summary>
		/// Gets or sets a value that contains the id of the current gateway role.
		/// </summary>
		/// <value>The gateway role identifier.</value>
		[ConfigurationProperty("id")]
		public string Id
		{
			// The identifier of the gateway role whose allowed addresses are listed.
			get { return (string)this["id"]; }
			set { this["id"] = value; }
		}


		/// <summary>
		/// Gets the element key.
		/// </summary>
		/// <returns>The element key.</returns>
		/// <param name="element">The gateway role collection element.</param>
		protected override object GetElementKey([NotNull] IPAddressConfigurationElementCollection element)
		{
			// Entries are keyed by the Id of each inner IP address collection, so one inner list
			// per gateway role.
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Id;
		}
	}
}
