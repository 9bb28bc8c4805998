using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector that delivers the mails of internal domains to E-Post servers.
	/// </summary>
	public sealed class EPostSendConnectorConfigurationElement : SendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the E-Post server of each internal domain.
		/// </summary>
		[ConfigurationProperty("domainMapping")]
		public EPostDomainMappingConfigurationElementCollection DomainMapping
		{
			get { return (EPostDomainMappingConfigurationElementCollection)this["domainMapping"]; }
			set { this["domainMapping"] = value; }
		}
	}
}
