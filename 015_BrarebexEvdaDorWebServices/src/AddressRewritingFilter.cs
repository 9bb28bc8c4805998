namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Filters for a subset of available address rewriting rules.
    /// </summary>
    public sealed class AddressRewritingFilter
    {
        /// <summary>
        /// Gets or sets a string that will be used when filtering address rules.
        /// If specified, only address rules which contain the filter string will be returned from the server.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Gets or sets the starting index.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the number of rows to be returned.
        /// </summary>
        public int Count { get; set; }
    }
}
