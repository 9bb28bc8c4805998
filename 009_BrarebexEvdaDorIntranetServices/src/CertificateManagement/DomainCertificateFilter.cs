using JetBrains.Annotations;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// Contains a filter that can be used to query for domain certificates.
    /// </summary>
    [UsedImplicitly]
    public class DomainCertificateFilter : IPagedFilter
    {
        /// <summary>
        /// Gets or sets the Domain
        /// </summary>
        public string DomainFilter { get; set; }

        /// <summary>
        /// Gets or sets the TrustFilterType
        /// </summary>
        public TrustFilterTypes TrustFilterTypes { get; set; }

        /// <summary>
        /// Gets or sets the offset of the first row that should be queried.
        /// </summary>
        public int? RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the number of rows that should be queried.
        /// </summary>
        public int? RowCount { get; set; }

        /// <summary>
        /// Generates a new instance of the <see cref="DomainCertificateFilter"/> class.
        /// </summary>
        public DomainCertificateFilter(string domainFilter, int rowOffset, int rowCount)
        {
            // The paging values become non-null here; the parameterless constructor leaves them
            // null.
            DomainFilter = domainFilter;
            RowOffset = rowOffset;
            RowCount = rowCount;
        }

        /// <summary>
        /// Generates a new empty instance of the <see cref="DomainCertificateFilter"/> class.
        /// </summary>
        public DomainCertificateFilter()
        {
        }
    }
}
