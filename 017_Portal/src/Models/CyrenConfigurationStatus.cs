namespace Portal.Models
{
    /// <summary>
    /// Defines enum for the AntiSpam Update status
    /// </summary>
    public enum CyrenConfigurationStatus
    {
        /// <summary>
        /// None is the default value, the status before any credentials check has a result.
        /// </summary>
        None,
        Success,
        InvalidCredentials
    }
}
