/*
 * Describes a domain with its name, tenant string, DKIM settings and lists of certificate and PGP
 * key summaries. The nested DkimConfiguration and PgpKeySummary objects are serialized inline
 * under their own keys, so a single JSON object carries the whole tree.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class OwnedDomain
    {
        public OwnedDomain()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OwnedDomain class.
        /// </summary>
        public OwnedDomain(string domain = default(string), IList<CertificateSummary> certificateSummaries = default(IList<CertificateSummary>), IList<PgpKeySummary> pgpKeySummaries = default(IList<PgpKeySummary>), string tenant = default(string), DkimConfiguration dkim = default(DkimConfiguration))
        {
            Domain = domain;
            CertificateSummaries = certificateSummaries;
            PgpKeySummaries = pgpKeySummaries;
            Tenant = tenant;
            Dkim = dkim;
        }

        [JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        /// <summary>
        /// The lists may be null when absent from the JSON; the constructor stores the caller's
        /// list reference without copying it, so later changes to that list show here.
        /// </summary>
        [JsonProperty(PropertyName = "certificateSummaries")]
        public IList<CertificateSummary> CertificateSummaries { get; set; }

        [JsonProperty(PropertyName = "pgpKeySummaries")]
        public IList<PgpKeySummary> PgpKeySummaries { get; set; }

        [JsonProperty(PropertyName = "tenant")]
        public string Tenant { get; set; }

        [JsonProperty(PropertyName = "dkim")]
        public DkimConfiguration Dkim { get; set; }
    }
}
