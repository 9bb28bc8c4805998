using System;
using System.ComponentModel;
using System.Configuration;
using System.Security.Cryptography;
using Brarebex.Configuration;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector that sends mails of a routing domain as AS2 messages to a partner.
	/// </summary>
	public sealed class AS2SendConnectorConfigurationElement : SendConnectorConfigurationElement
	{
		/// <summary>
		/// Gets or sets the URL of the partner's AS2 server.
		/// </summary>
		[ConfigurationProperty("url", DefaultValue = null)]
		public Uri Url
		{
			get { return (Uri)this["url"]; }
			set { this["url"] = value; }
		}

		/// <summary>
		/// Gets or sets the user name at the partner's server.
		/// </summary>
		[ConfigurationProperty("username")]
		public string Username
		{
			get { return (string)this["username"]; }
			set { this["username"] = value; }
		}

		/// <summary>
		/// Gets or sets the password at the partner's server.
		/// </summary>
		[ConfigurationProperty("password")]
		[TypeConverter(typeof(DpapiProtectedStringConverter))]
		public string Password
		{
			get { return (string)this["password"]; }
			set { this["password"] = value; }
		}

		/// <summary>
		/// Gets or sets the domain whose mails are sent through the connector.
		/// </summary>
		[ConfigurationProperty("routingDomain")]
		public string RoutingDomain
		{
			get { return (string)this["routingDomain"]; }
			set { this["routingDomain"] = value; }
		}

		/// <summary>
		/// Gets or sets the AS2 id of this side.
		/// </summary>
		[ConfigurationProperty("senderId")]
		public string SenderId
		{
			get { return (string)this["senderId"]; }
			set { this["senderId"] = value; }
		}

		/// <summary>
		/// Gets or sets the AS2 id of the partner.
		/// </summary>
		[ConfigurationProperty("receiverId")]
		public string ReceiverId
		{
			get { return (string)this["receiverId"]; }
			set { this["receiverId"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the own certificate messages are signed with.
		/// </summary>
		[ConfigurationProperty("signatureCertificateThumbprint")]
		public string SignatureCertificateThumbprint
		{
			get { return (string)this["signatureCertificateThumbprint"]; }
			set { this["signatureCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of the partner's certificate messages are encrypted for.
		/// </summary>
		[ConfigurationProperty("encryptionCertificateThumbprint")]
		public string EncryptionCertificateThumbprint
		{
			get { return (string)this["encryptionCertificateThumbprint"]; }
			set { this["encryptionCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets the thumbprint of a further certificate messages are encrypted for.
		/// </summary>
		[ConfigurationProperty("additionalEncryptionCertificateThumbprint")]
		public string AdditionalEncryptionCertificateThumbprint
		{
			get { return (string)this["additionalEncryptionCertificateThumbprint"]; }
			set { this["additionalEncryptionCertificateThumbprint"] = value; }
		}

		/// <summary>
		/// Gets or sets whether a signed receipt is requested.
		/// </summary>
		[ConfigurationProperty("requestSignedReceipt")]
		public bool RequestSignedReceipt
		{
			get { return (bool)this["requestSignedReceipt"]; }
			set { this["requestSignedReceipt"] = value; }
		}

		/// <summary>
		/// Gets or sets the hash algorithm of the signature.
		/// </summary>
		[ConfigurationProperty("hashAlgorithm")]
		public MessageIntegrityCheckAlgorithm HashAlgorithm
		{
			get { return (MessageIntegrityCheckAlgorithm)this["hashAlgorithm"]; }
			set { this["hashAlgorithm"] = value; }
		}

		/// <summary>
		/// Gets or sets the encryption algorithm.
		/// </summary>
		[ConfigurationProperty("encryptionAlgorithm")]
		public EncryptionAlgorithm EncryptionAlgorithm
		{
			get { return (EncryptionAlgorithm)this["encryptionAlgorithm"]; }
			set { this["encryptionAlgorithm"] = value; }
		}

		/// <summary>
		/// Gets or sets the RSA padding of the encryption.
		/// </summary>
		[ConfigurationProperty("encryptionPaddingAlgorithm")]
		public RSAEncryptionPaddingMode EncryptionPaddingAlgorithm
		{
			get { return (RSAEncryptionPaddingMode)this["encryptionPaddingAlgorithm"]; }
			set { this["encryptionPaddingAlgorithm"] = value; }
		}

		/// <summary>
		/// Gets or sets the RSA padding of the signature.
		/// </summary>
		[ConfigurationProperty("signaturePaddingAlgorithm")]
		public RSASignaturePaddingMode SignaturePaddingAlgorithm
		{
			get { return (RSASignaturePaddingMode)this["signaturePaddingAlgorithm"]; }
			set { this["signaturePaddingAlgorithm"] = value; }
		}

		/// <summary>
		/// Gets or sets a directory sent messages are also written to; none when empty.
		/// </summary>
		[ConfigurationProperty("debuggingDirectory")]
		public string DebuggingDirectory
		{
			get { return (string)this["debuggingDirectory"]; }
			set { this["debuggingDirectory"] = value; }
		}
	}
}
