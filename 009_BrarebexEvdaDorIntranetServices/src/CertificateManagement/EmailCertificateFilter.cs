using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// Contains a filter that can be used to query for email certificates.
    /// </summary>
    public sealed class EmailCertificateFilter : IPagedFilter
    {
        /// <summary>
        /// Gets or sets the mail address filter or null, if there shouldn't be any filter on the email address.
        /// </summary>
        public string MailAddressFilter { get; set; }

        /// <summary>
        /// Gets or sets the domain the mail addresses must belong to.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the start index.
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets the page size.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailCertificateFilter"/> class.
        /// </summary>
        public EmailCertificateFilter(string mailAddressFilter, string domain, int startIndex, int pageSize)
        {
            MailAddressFilter = mailAddressFilter;
            Domain = domain;
            StartIndex = startIndex;
            PageSize = pageSize;
        }

        /// <summary>
        /// Generates a new empty instance of the <see cref="EmailCertificateFilter"/> class.
        /// </summary>
        public EmailCertificateFilter()
        {
        }

        #region Explicit implementation of IPagedFilter

        /// <summary>
        /// The getter never returns null, because it comes from a non-null int.
        /// </summary>
        int? IPagedFilter.RowOffset
        {
            get
            {
                return StartIndex;
            }
            set
            {
                // A null offset becomes 0, which skips no rows, while a null count
                // becomes int.MaxValue, meaning no limit.
                StartIndex = value ?? 0;
            }
        }

        int? IPagedFilter.RowCount
        {
            get
            {
                return PageSize;
            }
            set
            {
                // A null page size means all rows, expressed as int.MaxValue.
                PageSize = value ?? int.MaxValue;
            }
        }

        #endregion
    }
}
