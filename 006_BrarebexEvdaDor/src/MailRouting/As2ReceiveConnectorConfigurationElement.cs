using System.ComponentModel;
using System.Configuration;
using Brarebex.Net;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A receive connector that accepts AS2 messages from a partner.
	/// </summary>
	public sealed class As2ReceiveConnectorConfigurationElement : ReceiveConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the internal address received messages are delivered to.
		/// </summary>
		[ConfigurationProperty("recipient")]
		[TypeConverter(typeof(EmailAddressTypeConverter))]
		public EmailAddress Recipient
		{
			get { return (EmailAddress)this["recipient"]; }
			set { this["recipient"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the own certificate receipts are signed with.
		/// </summary>
		[ConfigurationProperty("signatureCertificateThumbprint")]
		public string SignatureCertificateThumbprint
		{
			get { return (string)this["signatureCertificateThumbprint"]; }
			set { this["signatureCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the certificate the partner signs with.
		/// </summary>
		[ConfigurationProperty("expectedPartnerCertificateThumbprint")]
		public string ExpectedPartnerCertificateThumbprint
		{
			get { return (string)this["expectedPartnerCertificateThumbprint"]; }
			set { this["expectedPartnerCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the AS2 id of this side.
		/// </summary>
		[ConfigurationProperty("ownId")]
		public string OwnId
		{
			get { return (string)this["ownId"]; }
			set { this["ownId"] = value; }
		}

		/// <summary>
		/// Gets or sets the AS2 id of the partner.
		/// </summary>
		[ConfigurationProperty("partnerId")]
		public string PartnerId
		{
			get { return (string)this["partnerId"]; }
			set { this["partnerId"] = value; }
		}
	}
}
