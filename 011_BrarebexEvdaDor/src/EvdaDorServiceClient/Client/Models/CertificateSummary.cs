namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Summary for X509 certificates
    /// </summary>
    public class CertificateSummary
    {
        /// <summary>
        /// Initializes a new instance of the CertificateSummary class.
        /// </summary>
        public CertificateSummary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CertificateSummary class.
        /// </summary>
        /// <param name="encryptionCapability">If true, the certificate
        /// contains a private key with permission to use the key for
        /// encryption/decryption.</param>
        /// <param name="signingCapability">If true, the certificate
        /// contains a private key with permission to use the key to sign
        /// data.</param>
        /// <param name="issuerDistinguishedName">RFC 2253 formatted CAs
        /// distinguished name of the certificate.</param>
        /// <param name="issuerDisplayName">A display name for the
        /// certificates CA.</param>
        /// <param name="subjectDistinguishedName">RFC 2253 formatted
        /// subjects distinguished name of the certificate.</param>
        /// <param name="validFrom">Date of the beginning of the
        /// certificates validity.</param>
        /// <param name="validTo">Date of the certificates
        /// expiry.</param>
        /// <param name="thumbprint">Thumbprint used for X.509
        /// search.</param>
        /// <param name="storeId">The ID of the certificate store the
        /// certificates resides in.</param>
        /// <param name="mailAddresses">Associated e-mail addresses
        /// contained in the certificate.</param>
        public CertificateSummary(CryptographicKeyCapability? encryptionCapability = default(CryptographicKeyCapability?), CryptographicKeyCapability? signingCapability = default(CryptographicKeyCapability?), string issuerDistinguishedName = default(string), string issuerDisplayName = default(string), string subjectDistinguishedName = default(string), System.DateTime? validFrom = default(System.DateTime?), System.DateTime? validTo = default(System.DateTime?), string thumbprint = default(string), StoreId? storeId = default(StoreId?), System.Collections.Generic.IList<string> mailAddresses = default(System.Collections.Generic.IList<string>))
        {
            // These are three-state capabilities (Disallowed, Allowed, Required), not booleans,
            // despite the parameter text.
            EncryptionCapability = encryptionCapability;
            SigningCapability = signingCapability;
            // Distinguished names follow the RFC 2253 string format.
            IssuerDistinguishedName = issuerDistinguishedName;
            IssuerDisplayName = issuerDisplayName;
            SubjectDistinguishedName = subjectDistinguishedName;
            // These are the validity bounds. Nothing here checks that ValidFrom comes before
            // ValidTo.
            ValidFrom = validFrom;
            ValidTo = validTo;
            // The thumbprint is the key for X.509 lookup, so keep it exactly as received.
            Thumbprint = thumbprint;
            // The this qualifier separates the property from the StoreId enum type.
            this.StoreId = storeId;
            // May be null or empty when the certificate lists no addresses.
            MailAddresses = mailAddresses;

        }

        /// <summary>
        /// Gets or sets if true, the certificate contains a private key
        /// with permission to use the key for encryption/decryption.
        /// Possible values include: 'Disallowed', 'Allowed', 'Required'
        /// </summary>
        [JsonProperty(PropertyName = "encryptionCapability")]
        public CryptographicKeyCapability? EncryptionCapability { get; set; }

        /// <summary>
        /// Gets or sets if true, the certificate contains a private key
        /// with permission to use the key to sign data. Possible values
        /// include: 'Disallowed', 'Allowed', 'Required'
        /// </summary>
        [JsonProperty(PropertyName = "signingCapability")]
        public CryptographicKeyCapability? SigningCapability { get; set; }

        /// <summary>
        /// Gets or sets rFC 2253 formatted CAs distinguished name of the
        /// certificate.
        /// </summary>
        [JsonProperty(PropertyName = "issuerDistinguishedName")]
        public string IssuerDistinguishedName { get; set; }

        /// <summary>
        /// Gets or sets a display name for the certificates CA.
        /// </summary>
        [JsonProperty(PropertyName = "issuerDisplayName")]
        public string IssuerDisplayName { get; set; }

        /// <summary>
        /// Gets or sets rFC 2253 formatted subjects distinguished name of
        /// the certificate.
        /// </summary>
        [JsonProperty(PropertyName = "subjectDistinguishedName")]
        public string SubjectDistinguishedName { get; set; }

        /// <summary>
        /// Gets or sets date of the beginning of the certificates
        /// validity.
        /// </summary>
        [JsonProperty(PropertyName = "validFrom")]
        public System.DateTime? ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets date of the certificates expiry.
        /// </summary>
        [JsonProperty(PropertyName = "validTo")]
        public System.DateTime? ValidTo { get; set; }

        /// <summary>
        /// Gets or sets thumbprint used for X.509 search.
        /// </summary>
        [JsonProperty(PropertyName = "thumbprint")]
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the ID of the certificate store the certificates
        /// resides in. Possible values include: 'Manual', 'PublicKeyCache',
        /// 'Acme'
        /// </summary>
        [JsonProperty(PropertyName = "storeId")]
        public StoreId? StoreId { get; set; }

        /// <summary>
        /// Gets or sets associated e-mail addresses contained in the
        /// certificate.
        /// </summary>
        [JsonProperty(PropertyName = "mailAddresses")]
        public System.Collections.Generic.IList<string> MailAddresses { get; set; }

    }
}
