using System;
using System.Collections.Generic;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The changes of the keys and the cryptographic settings of one mail address.
    /// </summary>
    [Serializable]
    public class MailAddressUpdateInfo
    {
        public EmailAddress Address { get; set; }

        /// <summary>
        /// Gets or sets the certificates and PGP keys to add to the address.
        /// </summary>
        public IList<SerializedKeyEntry> KeysToAdd { get; set; }

        /// <summary>
        /// Gets or sets the thumbprints of the certificates and the footprints of the PGP keys to remove from the
        /// address.
        /// </summary>
        public IList<string> ThumbprintsToRemove { get; set; }

        /// <summary>
        /// Gets or sets the technology used for the address, or <see langword="null" /> to leave it unchanged.
        /// </summary>
        public CryptographicTechnologyPreference? PreferredTechnology { get; set; }

        /// <summary>
        /// Gets or sets the url protection of the address, or <see langword="null" /> to leave it unchanged.
        /// </summary>
        public UrlProtectionSettings UrlProtection { get; set; }
    }
}
