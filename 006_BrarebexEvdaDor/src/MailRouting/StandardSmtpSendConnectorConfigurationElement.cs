using System.ComponentModel;
using System.Configuration;
using System.Net;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector that delivers mails over SMTP through its dispatchers, for the domains its namespaces name.
	/// </summary>
	public sealed class StandardSmtpSendConnectorConfigurationElement : SendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets whether the connector delivers to the internal mail servers.
		/// </summary>
		[ConfigurationProperty("isLocalDelivery")]
		public bool IsLocalDelivery
		{
			get { return (bool)this["isLocalDelivery"]; }
			set { this["isLocalDelivery"] = value; }
		}

		/// <summary>
		/// Gets or sets the cost of the connector; of several connectors for a domain the cheapest is used.
		/// </summary>
		[ConfigurationProperty("cost")]
		public int Cost
		{
			get { return (int)this["cost"]; }
			set { this["cost"] = value; }
		}

		/// <summary>
		/// Gets or sets the dispatchers, tried in their order.
		/// </summary>
		[ConfigurationProperty("dispatchers")]
		public DispatcherConfigurationElementCollection Dispatchers
		{
			get { return (DispatcherConfigurationElementCollection)this["dispatchers"]; }
			set { this["dispatchers"] = value; }
		}

		/// <summary>
		/// Gets or sets the sender and destination domains the connector is used for.
		/// </summary>
		[ConfigurationProperty("namespaces")]
		public ConnectorNamespaceConfigurationElementCollection Namespaces
		{
			get { return (ConnectorNamespaceConfigurationElementCollection)this["namespaces"]; }
			set { this["namespaces"] = value; }
		}

		/// <summary>
		/// Gets the header values a mail must match to be sent through the connector.
		/// </summary>
		[ConfigurationProperty("headerMatches")]
		public HeaderMatchConfigurationElementCollection HeaderMatches
		{
			get { return (HeaderMatchConfigurationElementCollection)this["headerMatches"]; }
		}

		/// <summary>
		/// Gets or sets the host name announced instead of the machine name.
		/// </summary>
		[ConfigurationProperty("hostNameOverride")]
		public string HostNameOverride
		{
			get { return (string)this["hostNameOverride"]; }
			set { this["hostNameOverride"] = value; }
		}

		/// <summary>
		/// Gets or sets the local address connections are made from; any when null.
		/// </summary>
		[ConfigurationProperty("localIPAddressBinding")]
		[TypeConverter(typeof(IPAddressConverter))]
		public IPAddress LocalIPAddressBinding
		{
			get { return (IPAddress)this["localIPAddressBinding"]; }
			set { this["localIPAddressBinding"] = value; }
		}
	}
}
