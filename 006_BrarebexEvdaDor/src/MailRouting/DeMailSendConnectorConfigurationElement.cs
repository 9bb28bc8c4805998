using System.Configuration;
using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The settings shared by the De-Mail send connectors.
	/// </summary>
	public abstract class DeMailSendConnectorConfigurationElement : SendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the owned domains whose mails the connector sends.
		/// </summary>
		[ConfigurationProperty("associatedOwnedDomains")]
		public DomainReferenceConfigurationElementCollection AssociatedOwnedDomains
		{
			get { return (DomainReferenceConfigurationElementCollection)this["associatedOwnedDomains"]; }
			set { this["associatedOwnedDomains"] = value; }
		}
	}
}
