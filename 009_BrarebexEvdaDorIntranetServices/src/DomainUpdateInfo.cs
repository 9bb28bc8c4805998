using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The changes of the keys and the cryptographic settings of a domain.
    /// </summary>
    [Serializable]
    public class DomainUpdateInfo
    {
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the certificates and PGP keys to add to the domain.
        /// </summary>
        public IList<SerializedKeyEntry> KeysToAdd { get; set; }

        /// <summary>
        /// Gets or sets the thumbprints of the certificates and the footprints of the PGP keys to remove from the
        /// domain.
        /// </summary>
        public IList<string> ThumbprintsToRemove { get; set; }

        /// <summary>
        /// Gets or sets the technology used for the domain, or <see langword="null" /> to leave it unchanged.
        /// </summary>
        public CryptographicTechnologyPreference? PreferredTechnology { get; set; }
    }
}
