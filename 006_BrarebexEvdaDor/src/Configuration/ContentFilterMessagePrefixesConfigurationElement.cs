using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The prefixes put in front of the subject of mails whose content was filtered.
	/// </summary>
	public sealed class ContentFilterMessagePrefixesConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the prefix of filtered inbound mails.
		/// </summary>
		[ConfigurationProperty("inboundMails", DefaultValue = "")]
		public string InboundMails
		{
			get { return (string)this["inboundMails"]; }
			set { this["inboundMails"] = value; }
		}

		/// <summary>
		/// Gets or sets the prefix of filtered outbound mails.
		/// </summary>
		[ConfigurationProperty("outboundMails", DefaultValue = "")]
		public string OutboundMails
		{
			get { return (string)this["outboundMails"]; }
			set { this["outboundMails"] = value; }
		}
	}
}
