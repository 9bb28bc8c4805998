using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A domain of a partner as shown in lists.
    /// </summary>
    [Serializable]
    public class PublicDomainEntrySummary
    {
        public string Domain { get; set; }

        public CryptographicTechnologyPreference PreferredTechnology { get; set; }

        public IList<CertificateSummary> CertificateSummaries { get; set; }

        public IList<PgpKeySummary> PgpKeySummaries { get; set; }
    }
}
