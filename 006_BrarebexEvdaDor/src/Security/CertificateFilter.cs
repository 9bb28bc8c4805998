using System;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The base of the filters that select certificates and keys from the certificate stores, one page at a time.
    /// </summary>
    [Serializable]
    public abstract class CertificateFilter
    {
        /// <summary>
        /// Gets or sets the thumbprint (or footprint) of the keys to find. It may contain wildcards.
        /// </summary>
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the number of entries to skip.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of entries to return.
        /// </summary>
        public int Count { get; set; } = int.MaxValue;
    }
}
