namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// A filter that returns its result one page at a time. A <see langword="null" /> value means no paging window.
    /// </summary>
    public interface IPagedFilter
    {
        /// <summary>
        /// Gets or sets the number of rows to skip.
        /// </summary>
        int? RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of rows to return.
        /// </summary>
        int? RowCount { get; set; }
    }
}
