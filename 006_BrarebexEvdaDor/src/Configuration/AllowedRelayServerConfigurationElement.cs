using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A server allowed to relay mails through the gateway.
	/// </summary>
	public sealed class AllowedRelayServerConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the id of the entry.
		/// </summary>
		[ConfigurationProperty("id", IsRequired = true, IsKey = true)]
		public string Id
		{
			get { return (string)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets or sets the display name of the server.
		/// </summary>
		[ConfigurationProperty("name")]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the host name or IP address of the server.
		/// </summary>
		[ConfigurationProperty("address", IsRequired = true)]
		public string Address
		{
			get { return (string)this["address"]; }
			set { this["address"] = value; }
		}
	}
}
