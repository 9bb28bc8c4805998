using System;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Represents an AddinStatistic.
    /// </summary>
    public class AddinStatistic
    {
        /// <summary>
        /// Gets or sets the Addins name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Addins date.
        /// </summary>
        public DateTime Date { get; set; }
    }
}
