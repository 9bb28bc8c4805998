/*
 * A serializable holder that pairs one partner mail address with its preferred cryptographic
 * technology, summaries of its certificates and PGP keys, and its URL protection settings; it has
 * no logic of its own.
 */
using System;
using System.Collections.Generic;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A mail address of a partner with its keys and settings.
    /// </summary>
    [Serializable]
    public class TrustedPartnerAddressDetails
    {
        public EmailAddress Address { get; set; }

        public CryptographicTechnologyPreference PreferredTechnology { get; set; }

        /// <summary>
        /// Starts as null, as does PgpKeySummaries; nothing here creates either list.
        /// </summary>
        public IList<CertificateSummary> CertificateSummaries { get; set; }

        public IList<PgpKeySummary> PgpKeySummaries { get; set; }

        public UrlProtectionSettings UrlProtection { get; set; }
    }
}
