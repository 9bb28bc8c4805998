using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The settings shared by all kinds of receive connectors; each kind derives its own element.
	/// </summary>
	public abstract class ReceiveConnectorConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the connector, which identifies it within its collection.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets the key that identifies the connector towards the web services, its name.
		/// </summary>
		public string Key => Name;

		/// <summary>
		/// Gets or sets the thumbprint of the certificate the connector presents for TLS.
		/// </summary>
		[ConfigurationProperty("tlsCertificateThumbprint")]
		public string TlsCertificateThumbprint
		{
			get { return (string)this["tlsCertificateThumbprint"]; }
			set { this["tlsCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the PIN of the TLS certificate's private key.
		/// </summary>
		[ConfigurationProperty("tlsCertificatePin")]
		public string TlsCertificatePin
		{
			get { return (string)this["tlsCertificatePin"]; }
			set { this["tlsCertificatePin"] = value; }
		}
	}
}
