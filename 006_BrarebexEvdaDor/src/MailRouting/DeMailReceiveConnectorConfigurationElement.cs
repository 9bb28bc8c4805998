using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The settings shared by the De-Mail receive connectors.
	/// </summary>
	public abstract class DeMailReceiveConnectorConfigurationElement : PullReceiveConnectorConfigurationElement
	{
		/// <summary>
		/// Gets the fallback addresses of the De-Mail mailboxes, keyed by mailbox name.
		/// </summary>
		[ConfigurationProperty("fallbackAddressMapping")]
		public FallbackAddressToMailboxMappingConfigurationElementCollection FallbackAddressMapping
		{
			get { return (FallbackAddressToMailboxMappingConfigurationElementCollection)this["fallbackAddressMapping"]; }
		}
	}
}
