using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The connection to the DigiSeal server that signs documents.
	/// </summary>
	public sealed class DigiSealConnectionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets a value indicating whether the DigiSeal service is used.
		/// </summary>
		[ConfigurationProperty("isEnabled", DefaultValue = false)]
		public bool IsEnabled
		{
			get { return (bool)this["isEnabled"]; }
			set { this["isEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets the host name of the server.
		/// </summary>
		[ConfigurationProperty("serverName")]
		public string ServerName
		{
			get { return (string)this["serverName"]; }
			set { this["serverName"] = value; }
		}

		/// <summary>
		/// Gets or sets the TCP port of the server.
		/// </summary>
		[ConfigurationProperty("port", DefaultValue = 0)]
		[IntegerValidator(MinValue = 0, MaxValue = 65535)]
		public int Port
		{
			get { return (int)this["port"]; }
			set { this["port"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the certificate the gateway authenticates with at the server.
		/// </summary>
		[ConfigurationProperty("clientCertificateThumbprint")]
		public string ClientCertificateThumbprint
		{
			get { return (string)this["clientCertificateThumbprint"]; }
			set { this["clientCertificateThumbprint"] = value; }
		}
	}
}
