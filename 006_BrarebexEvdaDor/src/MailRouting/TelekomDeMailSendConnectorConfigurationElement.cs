using System;
using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector that sends De-Mails through the Telekom De-Mail service.
	/// </summary>
	public sealed class TelekomDeMailSendConnectorConfigurationElement : DeMailSendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the id of the connector.
		/// </summary>
		[ConfigurationProperty("id")]
		public Guid Id
		{
			get { return (Guid)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets the key of the connector towards the web services, its <see cref="Id"/>.
		/// </summary>
		public override string Key => Id.ToString();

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
