using System;
using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Represents the connectionTimeouts element of the proxy configuration: how long each step of
	/// an SMTP connection may take. The defaults follow the timeouts of RFC 5321, section 4.5.3.2.
	/// </summary>
	public sealed class ConnectionTimeoutsConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets how long the server waits for the next envelope command of a client.
		/// </summary>
		/// <value>The default value is five minutes.</value>
		[ConfigurationProperty("clientEnvelopeTimeout", DefaultValue = "00:05:00")]
		public TimeSpan ClientEnvelopeTimeout
		{
			get { return (TimeSpan)this["clientEnvelopeTimeout"]; }
			set { this["clientEnvelopeTimeout"] = value; }
		}

		/// <summary>
		/// Gets or sets how long the server waits for the next block of the mail content a client
		/// sends after DATA.
		/// </summary>
		/// <value>The default value is three minutes.</value>
		[ConfigurationProperty("clientBodyTimeout", DefaultValue = "00:03:00")]
		public TimeSpan ClientBodyTimeout
		{
			get { return (TimeSpan)this["clientBodyTimeout"]; }
			set { this["clientBodyTimeout"] = value; }
		}

		/// <summary>
		/// Gets or sets how long the gateway waits for a remote server while sending a mail to it.
		/// </summary>
		/// <value>The default value is ten minutes, the longest wait RFC 5321 allows a client (after the final dot of DATA).</value>
		[ConfigurationProperty("sendTimeout", DefaultValue = "00:10:00")]
		public TimeSpan SendTimeout
		{
			get { return (TimeSpan)this["sendTimeout"]; }
			set { this["sendTimeout"] = value; }
		}
	}
}
