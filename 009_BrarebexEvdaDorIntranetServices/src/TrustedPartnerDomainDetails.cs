/*
 * Holds one partner domain's trust data as a plain [Serializable] record, grouping the domain name
 * with its keys, filter references and security settings. It has no logic or checks, and the
 * Domain string and both summary lists start as null until something sets them, so readers must
 * handle unset values.
 */
using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A domain of a partner with its keys and settings.
    /// </summary>
    [Serializable]
    public class TrustedPartnerDomainDetails
    {
        public string Domain { get; set; }

        public CryptographicTechnologyPreference PreferredTechnology { get; set; }

        public IList<CertificateSummary> CertificateSummaries { get; set; }

        public IList<PgpKeySummary> PgpKeySummaries { get; set; }

        public ContentFilterSetReference InboundContentFilterSet { get; set; }

        public ContentFilterSetReference OutboundContentFilterSet { get; set; }

        public TransportSecurity TransportSecurity { get; set; }

        public UrlProtectionSettings UrlProtection { get; set; }
    }
}
