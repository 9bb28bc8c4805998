namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Contains the different ressources the WEB service provides
    /// </summary>
    public enum Resource
    {
        /// <summary>
        /// MessageTracking 
        /// </summary>
        MessageTracking = 1,

        /// <summary>
        /// Handling of blocked IPAddresses
        /// </summary>
        BlockedIPAddresses,

        /// <summary>
        /// Settings concerning the Logging of Messages
        /// </summary>
        Logging,

        /// <summary>
        /// Settings concerning monitoring
        /// </summary>
        Monitoring,

        /// <summary>
        /// Settings Concerning the EvdaDor Configuration
        /// </summary>
        Configuration,

        /// <summary>
        /// Settings concerning people and identities
        /// </summary>
        PeopleAndIdentities,

        /// <summary>
        /// Status of the EvdaDor environment 
        /// </summary>
        Environment,

        /// <summary>
        /// Configuration of services
        /// </summary>
        Services,

        /// <summary>
        /// Recognize problems with EvdaDor Core/Management Service/Intranet
        /// </summary>
        Issues,

        /// <summary>
        /// Performance counters of EvdaDor Core/Management Service/Intranet
        /// </summary>
        ServerPerformance,

        /// <summary>
        /// Recent events of EvdaDor Core/Management Service/Intranet
        /// </summary>
        EventLog,

        /// <summary>
        /// Settings concerning the confidential email
        /// </summary>
        TrustManagement,

        /// <summary>
        /// Manage large files/attachments
        /// </summary>
        LargeFiles,

        /// <summary>
        /// Manage disclaimers for address domains
        /// </summary>
        Disclaimer,

        /// <summary>
        /// Configure additional user fields as dynamic tokens
        /// </summary>
        CustomUserFields,

        /// <summary>
        /// Manage groups
        /// </summary>
        Groups,

        /// <summary>
        /// Configure local delivery
        /// </summary>
        LocalDeliveryConfiguration,

        /// <summary>
        /// DNS server configuration and settings
        /// </summary>
        DnsConfiguration,

        /// <summary>
        /// AppModules configuration and settings
        /// </summary>
        AppModules,

        /// <summary>
        /// DomainKeys Identified Mail (DKIM) configuration
        /// </summary>
        DkimKeys,

        /// <summary>
        /// Object of DNS monitoring
        /// </summary>
        DnsMonitoring,

        /// <summary>
        /// Contains the download link of EvdaDor URL Safeguard
        /// </summary>
        UrlSafeguard
    }
}
