namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Filters for a subset of send queues.
    /// </summary>
    public sealed class QueueInfoFilter : IPagableFilter
    {
        /// <summary>
        /// Gets or sets a string that will be used when filtering queues.
        /// If specified, only queues which contain the filter string will be returned from the server.
        /// </summary>
        public string DomainFilter { get; set; }

        /// <summary>
        /// Gets or sets the number of the first result that is to be returned.
        /// </summary>
        public int RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of items to be returned.
        /// </summary>
        public int RowCount { get; set; }
    }
}
