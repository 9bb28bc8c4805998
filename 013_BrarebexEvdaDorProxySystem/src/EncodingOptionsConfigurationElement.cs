using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the encodingOptions element of the proxy configuration.
	/// </summary>
	public sealed class EncodingOptionsConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the character set used for mails with non-ASCII content that
		/// declare none.
		/// </summary>
		/// <value>The default value is "utf-8".</value>
		[ConfigurationProperty("defaultEncodingForNonAsciiMails", DefaultValue = "utf-8")]
		public string DefaultEncodingForNonAsciiMails
		{
			get { return (string)this["defaultEncodingForNonAsciiMails"]; }
			set { this["defaultEncodingForNonAsciiMails"] = value; }
		}
	}
}
