using System;
using System.Collections.Generic;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Sends mails to a partner via AS2.
    /// </summary>
    [Serializable]
    public class AS2SendConnector : SendConnector, IScopedConnector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AS2SendConnector"/> class.
        /// </summary>
        public AS2SendConnector()
        {
            // Starts empty rather than null, so a new connector can be given roles without a null
            // check; the property may still be set to null later.
            AssociatedGatewayRoles = new List<string>();
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the url.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets the certificate from this organization used to
        /// sign incoming and outgoing mails.
        /// </summary>
        public SerializedKeyEntry SignatureCertificate { get; set; }

        /// <summary>
        /// Gets or sets the certificate from partner organization used 
        /// to encrypt the mails sent to them.
        /// </summary>
        public SerializedKeyEntry EncryptionCertificate { get; set; }

        /// <summary>
        /// Gets or sets the own as2 id (AS2-From).
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// Gets or sets the partner as2 id (AS2-To).
        /// </summary>
        public string ReceiverId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether requesting a signed receipt is requested.
        /// </summary>
        public bool RequestSignedReceipt { get; set; }

        /// <summary>
        /// List of associated gateways where the as2 send connector is available.<br />
        /// May be null if the send connector is available on all gateways.
        /// </summary>
        public IList<string> AssociatedGatewayRoles { get; set; }

        /// <summary>
        /// Gets or sets the routing domain.
        /// </summary>
        public string RoutingDomain { get; set; }

        /// <summary>
        /// Path to the storage directory for remote debugging.
        /// 
        /// <b>Don´t use in production environment.</b>
        /// </summary>
        public string DebuggingDirectory { get; set; }

        /// <summary>
        /// The thumbprint of the certificate that is used as secondary encryption certificate for the outgoing messages.
        /// </summary>
        public string AdditionalEncryptionCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets the hashing algorithm
        /// </summary>
        public MessageIntegrityCheckAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the encryption algorithm
        /// </summary>
        public EncryptionAlgorithm EncryptionAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the encryption Padding.
        /// </summary>
        public System.Security.Cryptography.RSAEncryptionPaddingMode EncryptionPaddingAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the signature Padding.
        /// </summary>
        public System.Security.Cryptography.RSASignaturePaddingMode SignaturePaddingAlgorithm { get; set; }
    }
}
