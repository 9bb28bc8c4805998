namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds the dkim private keys.
    /// </summary>
    public class DkimKeyConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the DkimKeyConfiguration class.
        /// </summary>
        public DkimKeyConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DkimKeyConfiguration class.
        /// </summary>
        /// <param name="domain">Gets or sets the domain to which this
        /// key applies.</param>
        /// <param name="name">Gets or sets the display name of this
        /// configuration.</param>
        /// <param name="rsaSelector">Gets or sets the selector to be used
        /// to form the dns topic: selector.z._domainkey.domain.com
        /// </param>
        public DkimKeyConfiguration(string domain = null, string name = null, string rsaSelector = null, byte[] rsaPrivateKey = null, byte[] edDsaKeySeed = null, string edDsaSelector = null)
        {
            // Domain is combined with the selectors to form the DNS name to publish.
            Domain = domain;
            Name = name;
            // The RSA and EdDSA keys each have their own selector, so both can be published under
            // different DNS names.
            RsaSelector = rsaSelector;
            // Serialized as base64 by Json.NET. A passphrase-protected key is not accepted.
            RsaPrivateKey = rsaPrivateKey;
            // Optional second key. Leave it null along with EdDsaSelector to use RSA only.
            EdDsaKeySeed = edDsaKeySeed;
            EdDsaSelector = edDsaSelector;
        }

        /// <summary>
        /// Gets or sets the domain to which this key applies.
        /// </summary>
        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the display name of this configuration.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the selector to be used to form the dns topic:
        /// selector.z._domainkey.domain.com
        /// </summary>
        [JsonProperty(PropertyName = "rsaSelector")]
        public string RsaSelector { get; set; }

        /// <summary>
        /// Gets or sets the data of the rsa private key.
        /// </summary>
        /// <remarks>
        /// This private key can be bered in ASN.1 format and must not be
        /// protected with a passphrase.
        /// </remarks>
        [JsonProperty(PropertyName = "rsaPrivateKey")]
        public byte[] RsaPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets the data of the EdDSA private key.
        /// </summary>
        /// <remarks>
        /// Can be PKCS#8 (Private-Key Information Syntax Specification)
        /// v1.2.
        /// </remarks>
        [JsonProperty(PropertyName = "edDsaKeySeed")]
        public byte[] EdDsaKeySeed { get; set; }

        /// <summary>
        /// Gets or sets the selector to be used to form the dns topic:
        /// selector.z._domainkey.domain.com
        /// </summary>
        [JsonProperty(PropertyName = "edDsaSelector")]
        public string EdDsaSelector { get; set; }
    }
}
