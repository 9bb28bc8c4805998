using System;
using System.Collections.Generic;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The properties of a PGP key that are shown in lists.
    /// </summary>
    [Serializable]
    public class PgpKeySummary
    {
        public string Footprint { get; set; }

        public PgpKeyType KeyType { get; set; }

        /// <summary>
        /// Gets or sets the primary identity of the key.
        /// </summary>
        public EmailAddressWithDisplayName MailAddress { get; set; }

        /// <summary>
        /// Gets or sets the other identities of the key.
        /// </summary>
        public IList<EmailAddressWithDisplayName> AdditionalMailAddresses { get; set; }

        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets the expiry of the key, or <see langword="null" /> if it does not expire.
        /// </summary>
        public DateTime? ValidTo { get; set; }

        public CryptographicKeyCapability EncryptionCapability { get; set; }

        public CryptographicKeyCapability SignatureCapability { get; set; }
    }
}
