using System;
using System.Configuration;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The settings shared by receive connectors that fetch mails from a server in an interval.
	/// </summary>
	public abstract class PullReceiveConnectorConfigurationElement : ReceiveConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets how the connection to the server is secured.
		/// </summary>
		[ConfigurationProperty("connectionSecurity")]
		public ConnectionSecurity ConnectionSecurity
		{
			get { return (ConnectionSecurity)this["connectionSecurity"]; }
			set { this["connectionSecurity"] = value; }
		}

		/// <summary>
		/// Gets or sets the interval in which mails are fetched.
		/// </summary>
		[ConfigurationProperty("downloadInterval", DefaultValue = "00:05:00")]
		public TimeSpan DownloadInterval
		{
			get { return (TimeSpan)this["downloadInterval"]; }
			set { this["downloadInterval"] = value; }
		}
	}
}
