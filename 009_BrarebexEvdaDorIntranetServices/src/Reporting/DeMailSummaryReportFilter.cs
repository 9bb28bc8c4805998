namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Represents a filter for the DeMail Report.
    /// </summary>
    public class DeMailSummaryReportFilter : ReportFilter
    {
        /// <summary>
        /// Gets or sets the language used for the generated report.
        /// </summary>
        public string IetfLanguageTag { get; set; }
    }
}
