namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// Summary for an input key reference of a PGP signing key.
    /// </summary>
    public class PgpKeySigningReference
    {
        /// <summary>
        /// Initializes a new instance of the PgpKeySigningReference class.
        /// </summary>
        public PgpKeySigningReference()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PgpKeySigningReference class.
        /// </summary>
        public PgpKeySigningReference(string keyId = default(string), string footprint = default(string), EmailAddressWithDisplayName mailAddress = default(EmailAddressWithDisplayName), System.DateTime? validFrom = default(System.DateTime?), System.DateTime? validTo = default(System.DateTime?), PgpKeyReferenceStatus? keyReferenceStatus = default(PgpKeyReferenceStatus?))
        {
            // The key id and footprint identify the referenced key. Both are kept as strings.
            KeyId = keyId;
            Footprint = footprint;
            // The user id is held as an address with an optional display name.
            MailAddress = mailAddress;
            ValidFrom = validFrom;
            // A null ValidTo means unlimited validity, so don't treat it as already expired.
            ValidTo = validTo;
            // Reports whether the referenced key was found, for example PartiallyFound or Revoked.
            KeyReferenceStatus = keyReferenceStatus;
        }

        /// <summary>
        /// Gets or sets the key id for this key id reference
        /// </summary>
        [JsonProperty(PropertyName = "keyId")]
        public string KeyId { get; set; }

        /// <summary>
        /// Gets or sets the footprint for this key id reference.
        /// </summary>
        [JsonProperty(PropertyName = "footprint")]
        public string Footprint { get; set; }

        /// <summary>
        /// Gets or sets the user id for this key id reference
        /// </summary>
        [JsonProperty(PropertyName = "mailAddress")]
        public EmailAddressWithDisplayName MailAddress { get; set; }

        /// <summary>
        /// Gets or sets the date of the issuance of the certificate
        /// </summary>
        [JsonProperty(PropertyName = "validFrom")]
        public System.DateTime? ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets the expiry date of the certificate, NULL for
        /// unlimited validity
        /// </summary>
        [JsonProperty(PropertyName = "validTo")]
        public System.DateTime? ValidTo { get; set; }

        /// <summary>
        /// Gets or sets the status of the referenced key, possible
        /// values. Possible values include: 'Unknown', 'Found',
        /// 'PartiallyFound', 'NotFound', 'FoundExpired', 'Revoked'
        /// </summary>
        [JsonProperty(PropertyName = "keyReferenceStatus")]
        public PgpKeyReferenceStatus? KeyReferenceStatus { get; set; }
    }
}
