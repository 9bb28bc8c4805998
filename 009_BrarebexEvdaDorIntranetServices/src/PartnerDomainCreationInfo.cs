using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The settings of a domain of a partner that is added.
    /// </summary>
    [Serializable]
    public class PartnerDomainCreationInfo
    {
        public string Domain { get; set; }

        public CryptographicTechnologyPreference PreferredTechnology { get; set; }

        /// <summary>
        /// Gets or sets the certificates and PGP keys of the domain.
        /// </summary>
        public IList<SerializedKeyEntry> Keys { get; set; }

        public ContentFilterSetReference InboundContentFilterSet { get; set; }

        public ContentFilterSetReference OutboundContentFilterSet { get; set; }
    }
}
