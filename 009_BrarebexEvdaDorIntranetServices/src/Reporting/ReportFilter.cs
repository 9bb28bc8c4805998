using System;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Contains a filter for the report data.
    /// </summary>
    public class ReportFilter
    {
        /// <summary>
        /// Gets or sets the grouping for the scope.
        /// </summary>
        public RecipientScope Scope { get; set; }

        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Gets or sets the report start.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets the report end.
        /// </summary>
        public DateTime End { get; set; }
    }
}
