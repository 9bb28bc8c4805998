namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds the dkim private keys.
    /// </summary>
    public class DkimKeyCoreConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the DkimKeyCoreConfiguration
        /// class.
        /// </summary>
        public DkimKeyCoreConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DkimKeyCoreConfiguration
        /// class.
        /// </summary>
        /// <param name="rsaSelector">Gets or sets the selector to be used
        /// to form the dns topic: selector._domainkey.domain.com
        /// </param>
        public DkimKeyCoreConfiguration(string rsaSelector = null, byte[] rsaPrivateKey = null, byte[] edDsaKeySeed = null, string edDsaSelector = null)
        {
            // The same key data as DkimKeyConfiguration, but without Domain and Name.
            RsaSelector = rsaSelector;
            // Raw key bytes, sent as base64 in JSON. Must not be passphrase-protected.
            RsaPrivateKey = rsaPrivateKey;
            EdDsaKeySeed = edDsaKeySeed;
            EdDsaSelector = edDsaSelector;
        }

        /// <summary>
        /// Gets or sets the selector to be used to form the dns topic:
        /// selector._domainkey.domain.com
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
        /// selector._domainkey.domain.com
        /// </summary>
        [JsonProperty(PropertyName = "edDsaSelector")]
        public string EdDsaSelector { get; set; }
    }
}
