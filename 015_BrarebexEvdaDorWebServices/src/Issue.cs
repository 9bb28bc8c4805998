using System;

using Brarebex.EvdaDor.Diagnostics;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes an issue.
    /// </summary>
    [Serializable]
    public class Issue
    {
        /// <summary>
        /// Gets or sets the severity of the issue.
        /// </summary>
        public Severity Severity { get; set; }

        /// <summary>
        /// Gets or sets the date the issue was reported.
        /// </summary>
        public DateTime ReportedOn { get; set; }

        /// <summary>
        /// Gets or sets the content of the issue.
        /// </summary>
        public Visual[] Content { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the issue can be acted upon.
        /// </summary>
        public bool IsActionable { get; set; }

        /// <summary>
        /// Gets or sets the name of a potential action.
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Gets or sets a unique id for the issue.
        /// </summary>
        public string Id { get; set; }
    }
}
