using System;
using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// An account at the Telekom De-Mail service. The Telekom De-Mail connectors name the
	/// account they use by its <see cref="Name"/>; the gateway authenticates with a client
	/// certificate.
	/// </summary>
	public class TelekomDeMailProviderConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the id of the account.
		/// </summary>
		[ConfigurationProperty("id", IsRequired = true, IsKey = true)]
		public string Id
		{
			get { return (string)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the account.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the URL of the service.
		/// </summary>
		[ConfigurationProperty("serviceUrl", DefaultValue = null)]
		public Uri ServiceUrl
		{
			get { return (Uri)this["serviceUrl"]; }
			set { this["serviceUrl"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the certificate the gateway authenticates with.
		/// </summary>
		[ConfigurationProperty("clientCertificateThumbprint")]
		public string ClientCertificateThumbprint
		{
			get { return (string)this["clientCertificateThumbprint"]; }
			set { this["clientCertificateThumbprint"] = value; }
		}
	}
}
