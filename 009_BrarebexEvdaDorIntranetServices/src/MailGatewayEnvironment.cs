namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Describes some system details, that influence the behavior of the Management Service.
    /// </summary>
    public class MailGatewayEnvironment
    {
        /// <summary>
        /// Is true if the system is configured in a way where the user is allowed to change the handling of the 
        /// confirm retrieves of mails on the hold.
        /// </summary>
        public bool CanConfigureConfirmationOfRetrieve { get; set; }

        /// <summary>
        /// Is true if the system is configured for de-mail usage.
        /// </summary>
        public bool IsDeMailConfigured { get; set; }

        /// <summary>
        /// If true the Active Directory can be used to Configure EvdaDor.
        /// </summary>
        public bool IsActiveDirectoryAvailable { get; set; }
    }
}
