using System.Configuration;
using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// An SMTP dispatcher whose connections can be secured with TLS.
	/// </summary>
	public abstract class SecurableSmtpDispatcherConfigurationElement : SmtpDispatcherConfigurationElement
	{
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
		/// Gets or sets the thumbprint of the certificate presented as client identity.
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
