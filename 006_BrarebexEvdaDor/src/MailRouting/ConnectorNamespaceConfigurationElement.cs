using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A pair of sender and destination domain patterns a send connector is used for.
	/// </summary>
	public sealed class ConnectorNamespaceConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the pattern of the sender domains, e.g. "*".
		/// </summary>
		[ConfigurationProperty("senderDomainPattern", IsRequired = true)]
		public string SenderDomainPattern
		{
			get { return (string)this["senderDomainPattern"]; }
			set { this["senderDomainPattern"] = value; }
		}

		/// <summary>
		/// Gets or sets the pattern of the destination domains, e.g. "*.example.com".
		/// </summary>
		[ConfigurationProperty("destinationDomainPattern", IsRequired = true)]
		public string DestinationDomainPattern
		{
			get { return (string)this["destinationDomainPattern"]; }
			set { this["destinationDomainPattern"] = value; }
		}
	}
}
