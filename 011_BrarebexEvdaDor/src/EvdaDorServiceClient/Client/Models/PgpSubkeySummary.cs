namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Summary for a subkey of a PGP key.
    /// </summary>
    public class PgpSubkeySummary
    {
        /// <summary>
        /// Initializes a new instance of the PgpSubkeySummary class.
        /// </summary>
        public PgpSubkeySummary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PgpSubkeySummary class.
        /// </summary>
        public PgpSubkeySummary(bool? isEnabled = default(bool?), bool? isRevoked = default(bool?), PgpKeyAlgorithm? type = default(PgpKeyAlgorithm?), int? keyLength = default(int?), string keyId = default(string), bool? canSign = default(bool?), bool? canEncrypt = default(bool?))
        {
            // IsEnabled also requires a valid master signature, so it can be false even when
            // IsRevoked is false.
            IsEnabled = isEnabled;
            IsRevoked = isRevoked;
            Type = type;
            // Key length is in bits, as reported by the service.
            KeyLength = keyLength;
            // The key id is a hexadecimal string, kept as text.
            KeyId = keyId;
            // CanSign and CanEncrypt are independent flags, so a subkey may allow both or neither.
            CanSign = canSign;
            CanEncrypt = canEncrypt;
        }

        /// <summary>
        /// Gets or sets is true if the subkey is not revoked and has a
        /// valid signature of the master key
        /// </summary>
        [JsonProperty(PropertyName = "isEnabled")]
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets is true if the subkey is revoked, false if the
        /// subkey is not revoked
        /// </summary>
        [JsonProperty(PropertyName = "isRevoked")]
        public bool? IsRevoked { get; set; }

        /// <summary>
        /// Gets or sets the type. Possible values include: 'Unknown',
        /// 'Rsa', 'DiffieHellman', 'Dsa'
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public PgpKeyAlgorithm? Type { get; set; }

        /// <summary>
        /// Gets or sets the key length
        /// </summary>
        [JsonProperty(PropertyName = "keyLength")]
        public int? KeyLength { get; set; }

        /// <summary>
        /// Gets or sets the id of the subkey in hexadecimal notation e.g.
        /// A6CA82EF2CF057E2
        /// </summary>
        [JsonProperty(PropertyName = "keyId")]
        public string KeyId { get; set; }

        /// <summary>
        /// Gets or sets true if the subkey can be used for signing
        /// </summary>
        [JsonProperty(PropertyName = "canSign")]
        public bool? CanSign { get; set; }

        /// <summary>
        /// Gets or sets true if the subkey can be used for encryption
        /// </summary>
        [JsonProperty(PropertyName = "canEncrypt")]
        public bool? CanEncrypt { get; set; }
    }
}
