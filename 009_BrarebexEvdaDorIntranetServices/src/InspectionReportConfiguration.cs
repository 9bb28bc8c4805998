using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The settings of the inspection reports the gateway adds to the mails it validated.
    /// </summary>
    [Serializable]
    public class InspectionReportConfiguration
    {
        public bool IsEnabled { get; set; }
    }
}
