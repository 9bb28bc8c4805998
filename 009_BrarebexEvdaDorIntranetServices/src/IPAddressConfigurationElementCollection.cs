using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents a collection of allowed gateway IP addresses.
	/// </summary>
	[ConfigurationCollection(typeof(IPAddressConfigurationElement), AddItemName="ip")]
	public sealed class IPAddressConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<IPAddressConfigurationElement, System.Net.IPAddress>
	{
		/// <summary>
		/// Gets or sets a value that contains the id of the current gateway role.
		/// </summary>
		/// <value>The gateway role identifier.</value>
		[ConfigurationProperty("id")]
		public string Id
		{
			// The gateway role this address list belongs to; it serves as the key in
			// GatewayRoleIPAddressConfigurationElementCollection.
			get { return (string)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets the element key.
		/// </summary>
		/// <returns>The element key.</returns>
		/// <param name="element">The allowed IP address collection element.</param>
		protected override object GetElementKey([NotNull] IPAddressConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// Addresses are the key, so a duplicate IP within one gateway role collides.
			return element.Address;
		}
	}
}
