using System;
using System.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <summary>
    /// Represents the smtpServerEndpoint configuration element of the EvdaDor.relayAgent section.
    /// </summary>
    public sealed class SmtpServicePointConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the number of maximum simultanous connections per endpoint that are allowed for the application.
		/// </summary>
		/// <value>The default value is 5.</value>
		[ConfigurationProperty("maxActiveConnectionsPerEndPoint", DefaultValue = 5)]
		public int MaxActiveConnectionsPerEndPoint
		{
			// The setter is private, so this value can only come from the configuration file or
			// the default of 5.
			get { return (int)this["maxActiveConnectionsPerEndPoint"]; }
			private set { this["maxActiveConnectionsPerEndPoint"] = value; }
		}

		/// <summary>
		/// Gets or sets a value that determines how long connections that are already made should be hold if no message was sent over.
		/// </summary>
		/// <value>The default value is 30 seconds.</value>
		[ConfigurationProperty("maxConnectionIdleTime", DefaultValue = "00:00:30")]
		public TimeSpan MaxConnectionIdleTime
		{
			get { return (TimeSpan)this["maxConnectionIdleTime"]; }
			set { this["maxConnectionIdleTime"] = value; }
		}

		/// <summary>
		/// Gets or sets a value that enables the recycling of <see cref="SmtpClient"/> objects after every MaximumMailsPerSession mails that were sent or received.
		/// </summary>
		/// <value>The default value is true.</value>
		[ConfigurationProperty("isServicePointRecyclingEnabled", IsRequired = false, DefaultValue = true)]
		public bool IsServicePointRecyclingEnabled
		{
			get { return (bool)this["isServicePointRecyclingEnabled"]; }
			set { this["isServicePointRecyclingEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of mails that should be sent or received with one session. After this count was reached the session will be renewed.
		/// </summary>
		/// <remarks>
		/// This value is used only, if IsServicePointRecyclingEnabled is true.
		/// <para />
		/// The number represents the number of mails which will be transferred by the session or in other words the used instance of <see cref="SmtpClient"/>.
		/// When configuring this value you have to take attention to the infrastructures of the endpoints you will communicate with. Some
		/// SMTP servers do have an limit to the number of mails they accept or receive with one session.
		/// <para />
		/// You can think of this number in a similar way as desktop users do to their desktop mail agents. In addition to the connection pooling it can
		/// help to avoid sudden problems with the remote SMTP servers over night.
		/// </remarks>
		[ConfigurationProperty("maximumMailsPerSession", IsRequired = false)]
		public int? MaximumMailsPerSession
		{
			// No default is declared; null means no limit on mails per session has been
			// configured.
			get { return (int?)this["maximumMailsPerSession"]; }
			set { this["maximumMailsPerSession"] = value; }
		}

		/// <summary>
		/// Gets or sets the duration how long an SslStreamAdapter should keep the SslProtocols value in cache.
		/// </summary>
		/// <remarks>
		/// Remember: Calls to the remote might cause problem because a cached SslProtocols value is out of date. Setting the value to
		/// a short period of time should prevent this problem.
		/// <para />
		/// If you are using SslStreamAdapters across threads in an asynchronouse way set this to a small value like 00:02:30.
		/// </remarks>
		[ConfigurationProperty("sslProtocolCacheDuration", DefaultValue = "00:10:00")]
		public TimeSpan SslProtocolCacheDuration
		{
			// The default string "00:10:00" is parsed as ten minutes.
			get { return (TimeSpan)this["sslProtocolCacheDuration"]; }
			set { this["sslProtocolCacheDuration"] = value; }
		}

		/// <summary>
		/// Read-only here, so the tunnel can only be switched on in the configuration file.
		/// </summary>
		[ConfigurationProperty("isProxyTunnelEnabled", DefaultValue = false)]
		public bool IsProxyTunnelEnabled => (bool)this["isProxyTunnelEnabled"];

		/// <summary>
		/// The address and port below take effect only when IsProxyTunnelEnabled is true.
		/// </summary>
		[ConfigurationProperty("proxyTunnelAddress", DefaultValue = "proxy.tunnelhost.example")]
		public string ProxyTunnelAddress
		{
			get { return (string)this["proxyTunnelAddress"]; }
			set { this["proxyTunnelAddress"] = value; }
		}

		[ConfigurationProperty("proxyTunnelPort", DefaultValue = 443)]
		public int ProxyTunnelPort
		{
			get { return (int)this["proxyTunnelPort"]; }
			set { this["proxyTunnelPort"] = value; }
		}
	}
}
