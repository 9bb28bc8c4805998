namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// A filter that always returns its result one page at a time.
    /// </summary>
    public interface IPagableFilter
    {
        /// <summary>
        /// Gets or sets the number of the first row to return.
        /// </summary>
        int RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of rows to return.
        /// </summary>
        int RowCount { get; set; }
    }
}
