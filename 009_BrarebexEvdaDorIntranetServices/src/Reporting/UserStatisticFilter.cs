namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Contains a filter for the user statistic.
    /// </summary>
    public sealed class UserStatisticFilter : ReportFilter
    {
        /// <summary>
        /// Gets or sets the time aggregation level for the statistics.
        /// </summary>
        public RecipientAggregationLevel AggregationLevel { get; set; }

        /// <summary>
        /// Gets or sets the statistic that should be evaluated.
        /// </summary>
        public ReportType ReportType { get; set; }

        /// <summary>
        /// Gets or sets the column that the resulting list is sorted by.
        /// </summary>
        public UserStatisticSortKey SortKey { get; set; }
    }
}
