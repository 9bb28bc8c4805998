using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A domain the company receives mails for, with the keys of the domain.
    /// </summary>
    [Serializable]
    public class OwnedDomain
    {
        public string Domain { get; set; }

        public string Tenant { get; set; }

        public IList<CertificateSummary> CertificateSummaries { get; set; }

        public IList<PgpKeySummary> PgpKeySummaries { get; set; }
    }
}
