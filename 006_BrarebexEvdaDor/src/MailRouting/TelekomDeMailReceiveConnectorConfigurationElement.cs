using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A receive connector that fetches De-Mails from the Telekom De-Mail service.
	/// </summary>
	public sealed class TelekomDeMailReceiveConnectorConfigurationElement : DeMailReceiveConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the Telekom De-Mail account (<see cref="TelekomDeMailProviderConfigurationElement"/>) the connector uses.
		/// </summary>
		[ConfigurationProperty("providerName")]
		public string ProviderName
		{
			get { return (string)this["providerName"]; }
			set { this["providerName"] = value; }
		}
	}
}
