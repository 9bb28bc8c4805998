namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Contains a summary information of the reporting role connection and database state.
    /// </summary>
    public class ReportingRoleSummaryInformation
    {
        /// <summary>
        /// Gets the number of EvdaDor Gateway Role connected to this database.
        /// This is not the number of Anti-Spam roles installed, but the number of roles uploading summary data to this database.
        /// </summary>
        public int AntiSpamRoleConnectionCount { get; set; }

        /// <summary>
        /// Gets a value indicating whether database connection settings have been configured for this instance of the Management Service.
        /// </summary>
        public bool IsDatabaseConnectionConfigured { get; set; }
    }
}
