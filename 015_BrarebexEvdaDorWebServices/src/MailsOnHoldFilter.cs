using Brarebex.EvdaDor.WebServices.Proxy;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Filters for a subset of mails on hold.
    /// </summary>
    public sealed class MailsOnHoldFilter : IPagableFilter
    {
        /// <summary>
        /// Gets or sets a string that will be used when filtering mails on hold.
        /// If specified, only mails on hold which contain the filter string in the subject
        /// will be returned from the server.
        /// </summary>
        public string SubjectFilter { get; set; }

        /// <summary>
        /// Gets or sets a string that will be used when filtering mails on hold.
        /// If specified, only mails on hold which contain the filter string in the sender address
        /// will be returned from the server.
        /// </summary>
        public string SenderFilter { get; set; }

        /// <summary>
        ///  Gets or sets a string that will be used when filtering mails on hold.
        /// If specified, only mails on hold which contain the filter string in the recipient address
        /// will be returned from the server.
        /// </summary>
        public string RecipientFilter { get; set; }

        /// <summary>
        ///  Gets or sets a string that will be used when filtering mails on hold.
        /// If specified, only mails on hold which are of one of the specified categories
        /// will be returned from the server.
        /// </summary>
        public FailedMailProcessCategories Categories { get; set; }

        /// <summary>
        /// Gets or sets the first row that should be returned.
        /// </summary>
        public int RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the maximum rows that should be returned.
        /// </summary>
        public int RowCount { get; set; }
    }
}
