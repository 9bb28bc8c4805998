using System;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A receive connector that accepts mails over SMTP on an address and port.
	/// </summary>
	public sealed class SmtpReceiveConnectorConfigurationElement : ReceiveConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the address the connector listens on.
		/// </summary>
		[ConfigurationProperty("address")]
		[TypeConverter(typeof(IPAddressConverter))]
		public IPAddress Address
		{
			get { return (IPAddress)this["address"]; }
			set { this["address"] = value; }
		}

		/// <summary>
		/// Gets or sets the port the connector listens on.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 25)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		/// <summary>
		/// Gets or sets how connections are secured.
		/// </summary>
		[ConfigurationProperty("connectionSecurity")]
		public ConnectionSecurity ConnectionSecurity
		{
			get { return (ConnectionSecurity)this["connectionSecurity"]; }
			set { this["connectionSecurity"] = value; }
		}

		/// <summary>
		/// Gets or sets whether clients that misbehave are blocked by their IP address.
		/// </summary>
		[ConfigurationProperty("isIPBlockingEnabled")]
		public bool IsIPBlockingEnabled
		{
			get { return (bool)this["isIPBlockingEnabled"]; }
			set { this["isIPBlockingEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets how long a client stays blocked.
		/// </summary>
		[ConfigurationProperty("ipBlockDuration", DefaultValue = "01:00:00")]
		public TimeSpan IPBlockDuration
		{
			get { return (TimeSpan)this["ipBlockDuration"]; }
			set { this["ipBlockDuration"] = value; }
		}

		/// <summary>
		/// Gets or sets how much suspicious clients are slowed down.
		/// </summary>
		[ConfigurationProperty("tarpitting")]
		public TarpittingLevel Tarpitting
		{
			get { return (TarpittingLevel)this["tarpitting"]; }
			set { this["tarpitting"] = value; }
		}

		/// <summary>
		/// Gets or sets whether clients must identify themselves with a certificate.
		/// </summary>
		[ConfigurationProperty("clientIdentitySecurityRequirement")]
		public ClientIdentitySecurityRequirement ClientIdentitySecurityRequirement
		{
			get { return (ClientIdentitySecurityRequirement)this["clientIdentitySecurityRequirement"]; }
			set { this["clientIdentitySecurityRequirement"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the certificate clients must identify themselves with.
		/// </summary>
		[ConfigurationProperty("clientIdentityCertificateThumbprint")]
		public string ClientIdentityCertificateThumbprint
		{
			get { return (string)this["clientIdentityCertificateThumbprint"]; }
			set { this["clientIdentityCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the host name the connector announces instead of the machine name.
		/// </summary>
		[ConfigurationProperty("hostNameOverride")]
		public string HostNameOverride
		{
			get { return (string)this["hostNameOverride"]; }
			set { this["hostNameOverride"] = value; }
		}

		/// <summary>
		/// Gets or sets how many invalid recipients a client may name before it is refused.
		/// </summary>
		[ConfigurationProperty("maxInvalidRecipients")]
		public int MaxInvalidRecipients
		{
			get { return (int)this["maxInvalidRecipients"]; }
			set { this["maxInvalidRecipients"] = value; }
		}
	}
}
