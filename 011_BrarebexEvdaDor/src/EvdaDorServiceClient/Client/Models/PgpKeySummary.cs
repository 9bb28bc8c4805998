/*
 * Summarizes a PGP key for JSON transfer: its encryption and signature capabilities, key type,
 * primary and additional mail addresses, validity window, a footprint string, nested subkey
 * summaries and signer references. Enum-typed properties are nullable, so a key missing from the
 * JSON leaves them null rather than defaulting to the first member. OwnedDomain holds a list of
 * these under "pgpKeySummaries".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class PgpKeySummary
    {
        public PgpKeySummary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PgpKeySummary class.
        /// </summary>
        public PgpKeySummary(CryptographicKeyCapability? encryptionCapability = default(CryptographicKeyCapability?), CryptographicKeyCapability? signatureCapability = default(CryptographicKeyCapability?), PgpKeyType? keyType = default(PgpKeyType?), EmailAddressWithDisplayName mailAddress = default(EmailAddressWithDisplayName), DateTime? validFrom = default(DateTime?), DateTime? validTo = default(DateTime?), string footprint = default(string), IList<PgpSubkeySummary> pgpKeySummaries = default(IList<PgpSubkeySummary>), IList<EmailAddressWithDisplayName> additionalMailAddresses = default(IList<EmailAddressWithDisplayName>), IList<PgpKeySigningReference> signers = default(IList<PgpKeySigningReference>))
        {
            EncryptionCapability = encryptionCapability;
            SignatureCapability = signatureCapability;
            KeyType = keyType;
            MailAddress = mailAddress;
            ValidFrom = validFrom;
            ValidTo = validTo;
            Footprint = footprint;
            PgpKeySummaries = pgpKeySummaries;
            AdditionalMailAddresses = additionalMailAddresses;
            Signers = signers;
        }

        /// <summary>
        /// Typed as CryptographicKeyCapability, whose string forms none, notSupported, isSupported
        /// and isActive are mapped in CryptographicKeyCapabilityEnumExtension; SignatureCapability
        /// uses the same type.
        /// </summary>
        [JsonProperty(PropertyName = "encryptionCapability")]
        public CryptographicKeyCapability? EncryptionCapability { get; set; }

        [JsonProperty(PropertyName = "signatureCapability")]
        public CryptographicKeyCapability? SignatureCapability { get; set; }

        [JsonProperty(PropertyName = "keyType")]
        public PgpKeyType? KeyType { get; set; }

        [JsonProperty(PropertyName = "mailAddress")]
        public EmailAddressWithDisplayName MailAddress { get; set; }

        /// <summary>
        /// ValidFrom and ValidTo are independent nullable values; nothing in this class relates one
        /// to the other.
        /// </summary>
        [JsonProperty(PropertyName = "validFrom")]
        public DateTime? ValidFrom { get; set; }

        [JsonProperty(PropertyName = "validTo")]
        public DateTime? ValidTo { get; set; }

        [JsonProperty(PropertyName = "footprint")]
        public string Footprint { get; set; }

        /// <summary>
        /// This list holds PgpSubkeySummary items, not PgpKeySummary, yet maps to the key
        /// "pgpKeySummaries", the same key OwnedDomain uses for its list of whole keys.
        /// </summary>
        [JsonProperty(PropertyName = "pgpKeySummaries")]
        public IList<PgpSubkeySummary> PgpKeySummaries { get; set; }

        [JsonProperty(PropertyName = "additionalMailAddresses")]
        public IList<EmailAddressWithDisplayName> AdditionalMailAddresses { get; set; }

        [JsonProperty(PropertyName = "signers")]
        public IList<PgpKeySigningReference> Signers { get; set; }
    }
}
