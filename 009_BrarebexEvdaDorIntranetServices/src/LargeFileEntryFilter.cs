using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    using Brarebex.EvdaDor.WebPortal;
    using Brarebex.EvdaDor.WebServices;

    /// <summary>
    /// Serializable so the filter can be serialized as a whole. Every range and paging value is
    /// nullable, so an unset criterion stays null instead of taking a default.
    /// </summary>
    [Serializable]
    public class LargeFileEntryFilter : IPagedFilter
    {
        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public long? MinSize { get; set; }

        public long? MaxSize { get; set; }

        /// <summary>
        /// Gets or sets an additional offset that may be used to skip rows.
        /// </summary>
        public int? RowOffset { get; set; }

        /// <summary>
        /// Gets or sets the number of rows to return.
        /// </summary>
        public int? RowCount { get; set; }

        public LargeFileEntryFilterTypes Status { get; set; }
    }
}
