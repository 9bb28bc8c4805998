using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;
using System;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents an enveloped message recipient, 
    /// </summary>
    public class EnvelopedMessageRecipient
    {
        /// <summary>
        /// Initializes a new instance of the <seealso cref="EnvelopedMessageRecipient"/> class.
        /// </summary>
        /// <param name="certificate">The recipient certificate.</param>
        /// <param name="encryptionIdentifier">The encryption algorithm used for encrypting CMS message recipients.</param>
        public EnvelopedMessageRecipient([NotNull] X509Certificate2 certificate, RsaEncryptionIdentifier encryptionIdentifier)
        {
            // The certificate is checked for null before it is read below, because the issuer and
            // serial number come from it.
            Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
            EncryptionAlgorithm = encryptionIdentifier;
            // The issuer is converted once here so that later recipient matching works on the
            // ASN.1 form instead of the certificate.
            IssuerName = Asn1X500DistinguishedName.FromX500DistinguishedName(certificate.IssuerName);
            // The serial number is taken from the certificate as its hex string.
            SerialNumber = certificate.SerialNumber;
        }

        /// <summary>
        /// Gets the recipient certificate.
        /// </summary>
        /// <value>The recipient certificate.</value>
        [NotNull]
        public X509Certificate2 Certificate { get; }

        /// <summary>
        /// Gets the issuer name of the recipient certificate.
        /// </summary>
        /// <value>The issuer name of the recipient certificate.</value>
        [NotNull]
        public Asn1X500DistinguishedName IssuerName { get; }

        /// <summary>
        /// Gets the serial number of the recipient certificate.
        /// </summary>
        /// <value>The serial number of the recipient certificate.</value>
        [NotNull]
        public string SerialNumber { get; }

        /// <summary>
        /// Gets the encryption algorithm identifier.
        /// </summary>
        [NotNull]
        public Asn1AlgorithmIdentifier EncryptionAlgorithm { get; }
    }
}
