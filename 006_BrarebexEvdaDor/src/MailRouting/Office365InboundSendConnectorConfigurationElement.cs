using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector that delivers mails to the inbound connector of Office 365.
	/// </summary>
	public sealed class Office365InboundSendConnectorConfigurationElement : SendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the cost of the connector; of several connectors for a domain the cheapest is used.
		/// </summary>
		[ConfigurationProperty("cost")]
		public int Cost
		{
			get { return (int)this["cost"]; }
			set { this["cost"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the certificate presented to Office 365.
		/// </summary>
		[ConfigurationProperty("tlsCertificateThumbprint")]
		public string TlsCertificateThumbprint
		{
			get { return (string)this["tlsCertificateThumbprint"]; }
			set { this["tlsCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the PIN of that certificate's private key.
		/// </summary>
		[ConfigurationProperty("tlsCertificatePin")]
		public string TlsCertificatePin
		{
			get { return (string)this["tlsCertificatePin"]; }
			set { this["tlsCertificatePin"] = value; }
		}
	}
}
