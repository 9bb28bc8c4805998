using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A server that is sent the XCLIENT command (a Postfix extension) with the attributes of the original SMTP client.
	/// </summary>
	public sealed class XClientSettingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the host name or IP address of the server the XCLIENT command is sent to.
		/// </summary>
		[ConfigurationProperty("host", IsRequired = true, IsKey = true)]
		public string Host
		{
			get { return (string)this["host"]; }
			set { this["host"] = value; }
		}
	}
}
