using System;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The base of the filters that select certificates and keys from the certificate stores, one page at a time.
    /// </summary>
    [Serializable]
    public abstract class CertificateFilter : RangeFilter
    {
        protected CertificateFilter(CertificateStoreIds storeIds, CertificateStoreLocations storeLocations)
        {
            StoreIds = storeIds;
            StoreLocations = storeLocations;
        }

        /// <summary>
        /// Gets or sets the thumbprint (or footprint) of the keys to find. It may contain wildcards.
        /// </summary>
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets the stores to search.
        /// </summary>
        public CertificateStoreIds StoreIds { get; set; }

        /// <summary>
        /// Gets the store locations to search.
        /// </summary>
        public CertificateStoreLocations StoreLocations { get; set; }

        /// <summary>
        /// Gets or sets the validity the keys must have.
        /// </summary>
        public KeyValidity Validity { get; set; } = KeyValidity.All;
    }
}
