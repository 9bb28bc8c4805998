using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The actions the entries of the content filter sets refer to by name.
	/// </summary>
	public sealed class ContentFilterActionsConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets the actions taken on attachments of mails passing the gateway.
		/// </summary>
		[ConfigurationProperty("smtpContentFilterActions")]
		public SmtpContentFilterActionConfigurationElementCollection SmtpContentFilterActions => (SmtpContentFilterActionConfigurationElementCollection)this["smtpContentFilterActions"];

		/// <summary>
		/// Gets the actions taken on files uploaded to the Web Portal.
		/// </summary>
		[ConfigurationProperty("webPortalContentFilterActions")]
		public WebPortalContentFilterActionConfigurationElementCollection WebPortalContentFilterActions => (WebPortalContentFilterActionConfigurationElementCollection)this["webPortalContentFilterActions"];
	}
}
