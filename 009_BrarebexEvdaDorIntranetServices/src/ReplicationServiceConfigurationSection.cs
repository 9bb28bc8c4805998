namespace Brarebex.EvdaDor.IntranetServices
{
    using System;
    using System.Configuration;

    using Brarebex.Configuration;
    using Brarebex.EvdaDor.AntiSpam;
    using Brarebex.EvdaDor.Configuration;
    using Brarebex.EvdaDor.Cryptography;
    using Brarebex.EvdaDor.ProxySystem;
    using Brarebex.EvdaDor.Security.PublicKeyLookup;

    /// <summary>
    /// Represents a configuration section that configures all settings related to the configuration replication service.
    /// </summary>
    public class ReplicationServiceConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Key under which this section is stored. Open and Create both use it, and it differs from
        /// the intranet services section name. Several element names differ from their property
        /// names. For example, IPAddressConfiguration is stored as
        /// gatewayRoleIPAddressConfigurationElementCollection. Renaming a property must keep its
        /// attribute string, or existing files stop binding.
        /// </summary>
        private const string ConfigurationSectionName = "brarebex.evdador.configurationreplication";

        /// <summary>
        /// Gets owned domains used for the content filter.
        /// </summary>
        [ConfigurationProperty("ownedDomains")]
        public OwnedDomainElementCollection OwnedDomains => (OwnedDomainElementCollection)this["ownedDomains"];

        /// <summary>
        /// Gets the available sets of content filters.
        /// </summary>
        [ConfigurationProperty("contentFilters")]
        public ContentFilterSetConfigurationElementCollection ContentFilters => (ContentFilterSetConfigurationElementCollection)this["contentFilters"];

        /// <summary>
        /// Gets the actions used for message rejection.
        /// </summary>
        [ConfigurationProperty("contentFilterActions")]
        public ContentFilterActionsConfigurationElement ContentFilterActions => (ContentFilterActionsConfigurationElement)this["contentFilterActions"];

        /// <summary>
        /// Gets the prefixes used for qualification of rejected messages.
        /// </summary>
        [ConfigurationProperty("contentFilterPrefixes")]
        public ContentFilterMessagePrefixesConfigurationElement ContentFilterPrefixes => (ContentFilterMessagePrefixesConfigurationElement)this["contentFilterPrefixes"];

        /// <summary>
        /// Gets settings regarding mails on hold.
        /// </summary>
        [ConfigurationProperty("mailsOnHold")]
        public MailsOnHoldConfigurationElement MailsOnHold => (MailsOnHoldConfigurationElement)this["mailsOnHold"];

        /// <summary>
        /// Gets the availble configurations for notifications.
        /// </summary>
        [ConfigurationProperty("mailNotifications")]
        public MailNotificationConfigurationElement MailNotifications => (MailNotificationConfigurationElement)this["mailNotifications"];

        /// <summary>
        /// Gets naming prefixes added to mail headers.
        /// </summary>
        [ConfigurationProperty("mailGatewayHeaders")]
        public MailGatewayHeadersConfigurationElement MailGatewayHeaders => (MailGatewayHeadersConfigurationElement)this["mailGatewayHeaders"];

        /// <summary>
        /// Gets public lookup directory settings.
        /// </summary>
        [ConfigurationProperty("publicLdapDirectoryConnections")]
        public PublicLdapDirectoryConnectionConfigurationElementCollection PublicLdapDirectoryConnections => (PublicLdapDirectoryConnectionConfigurationElementCollection)this["publicLdapDirectoryConnections"];

        /// <summary>
        /// Gets keys from third parties which are trusted.
        /// </summary>
        [ConfigurationProperty("openKeys")]
        public OpenKeysConfigurationElement OpenKeys => (OpenKeysConfigurationElement)this["openKeys"];

        /// <summary>
        /// Gets the settings for inspection reports.
        /// </summary>
        [ConfigurationProperty("inspectionReport")]
        public InspectionReportConfigurationElement InspectionReport => (InspectionReportConfigurationElement)this["inspectionReport"];

        /// <summary>
        /// Gets the settings for address allow block list.
        /// </summary>
        [ConfigurationProperty("gatewayRoleIPAddressConfigurationElementCollection")]
        public GatewayRoleIPAddressConfigurationElementCollection IPAddressConfiguration => (GatewayRoleIPAddressConfigurationElementCollection)this["gatewayRoleIPAddressConfigurationElementCollection"];

        /// <summary>
        /// Gets the dkim key profiles.
        /// </summary>
        [ConfigurationProperty("dkimKeys")]
        [Obsolete("DKIM Keys have been migrated to the Database. Use this property only for migration purposes.")]
        public DkimKeyConfigurationElementCollection DkimKeys => (DkimKeyConfigurationElementCollection)this["dkimKeys"];

        /// <summary>
        /// Gets the smtplogging configuration
        /// </summary>
        [ConfigurationProperty("smtpLogging")]
        public SmtpLoggingConfigurationElement SmtpLogging => (SmtpLoggingConfigurationElement)this["smtpLogging"];

        /// <summary>
        /// Opens the <see cref="ReplicationServiceConfigurationSection"/>.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <returns>An instance of <see cref="ReplicationServiceConfigurationSection"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="configurationManager"/> is <see langword="null" />.</exception>
        public static ReplicationServiceConfigurationSection Open(IConfigurationManager configurationManager)
        {
            // Checked first so a missing manager fails with an ArgumentNullException that names
            // the parameter, not a NullReferenceException in the call below.
            if (configurationManager == null)
            {
                throw new System.ArgumentNullException(nameof(configurationManager));
            }

            // Every property of the section reads through the returned instance. Child elements
            // and collections hold the values loaded under the section name, or their declared
            // defaults where nothing was stored.
            return configurationManager.GetSection<ReplicationServiceConfigurationSection>(ConfigurationSectionName);
        }

        /// <summary>
        /// Creates a new version of <see cref="ReplicationServiceConfigurationSection"/> in the configurationManager.
        /// Any existing version is overwritten.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <returns>An instance of <see cref="ReplicationServiceConfigurationSection"/>.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="configurationManager"/> is <see langword="null" />.</exception>
        public static ReplicationServiceConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new System.ArgumentNullException(nameof(configurationManager));
            }

            // In a new section every child element and collection is at its defaults, and
            // HasGatewayRoleDataBeenCollected is false. The configuration therefore counts as not
            // yet collected from a gateway role.
            var configurationSection = new ReplicationServiceConfigurationSection();
            // Registered under the same name Open reads from, so the replacement takes the place
            // of any section stored there before.
            configurationManager.CreateSection(ConfigurationSectionName, configurationSection);
            return configurationSection;
        }

        /// <summary>
        /// Gets the allowed relay servers.
        /// </summary>
        [ConfigurationProperty("allowedRelayServers")]
        public AllowedRelayServerConfigurationElementCollection AllowedRelayServers => (AllowedRelayServerConfigurationElementCollection)this["allowedRelayServers"];

        /// <summary>
        /// Gets the text message provider collection.
        /// </summary>
        [ConfigurationProperty("textMessageProviders")]
        public TextMessageProviderConfigurationElementCollection TextMessageProviders => (TextMessageProviderConfigurationElementCollection)this["textMessageProviders"];

        /// <summary>
        /// Gets how a partner is considered trustworthy.
        /// </summary>
        [ConfigurationProperty("levelOfTrust")]
        public IntranetRoleLevelOfTrustConfigurationElement LevelOfTrust => (IntranetRoleLevelOfTrustConfigurationElement)this["levelOfTrust"];

        /// <summary>
        /// Gets the outbound rules collection.
        /// </summary>
        [ConfigurationProperty("rules")]
        public RuleElementCollection Rules => (RuleElementCollection)this["rules"];

        /// <summary>
        /// Gets the smtp protocol configuration.
        /// </summary>
        [ConfigurationProperty("smtpProtocol")]
        public SmtpProtocolConfigurationElement SmtpProtocol => (SmtpProtocolConfigurationElement)this["smtpProtocol"];

        /// <summary>
        /// Gets all available SMTP host names.
        /// </summary>
        [ConfigurationProperty("smtpHostNames")]
        public SmtpHostNameConfigurationElementCollection SmtpHostNames => (SmtpHostNameConfigurationElementCollection)this["smtpHostNames"];

        /// <summary>
        /// Gets or sets a value indicating whether the initial configuration has been read from gateway role or has been
        /// initialized locally.
        /// </summary>
        [ConfigurationProperty("hasGatewayRoleDataBeenCollected", DefaultValue = false)]
        public bool HasGatewayRoleDataBeenCollected
        {
            // DefaultValue is false, so the cast to bool never sees null. A file without the
            // attribute reads as not yet collected from a gateway role.
            get { return (bool)this["hasGatewayRoleDataBeenCollected"]; }

            // Setting the value through the indexer marks the element as modified, as with any
            // ConfigurationElement property.
            set { this["hasGatewayRoleDataBeenCollected"] = value; }
        }

        /// <summary>
        /// Gets the DigiSeal connection configuration.
        /// </summary>
        [ConfigurationProperty("digiSealConnection")]
        public DigiSealConnectionConfigurationElement DigiSealConnection => (DigiSealConnectionConfigurationElement)this["digiSealConnection"];

        /// <summary>
        /// The processing instructions collection binds to the processingInstructions element. The
        /// string must stay as it is for existing files to load.
        /// </summary>
        [ConfigurationProperty("processingInstructions")]
        public ProcessingInstructionConfigurationElementCollection ProcessingInstructions => (ProcessingInstructionConfigurationElementCollection)this["processingInstructions"];

        /// <summary>
        /// Gets the mail routing configuration.
        /// </summary>
        [ConfigurationProperty("mailRouting")]
        public MailRoutingConfigurationElement MailRouting => (MailRoutingConfigurationElement)this["mailRouting"];

        /// <summary>
        /// Gets the configuration for archiving.
        /// </summary>
        [ConfigurationProperty("archiving")]
        public ArchivingConfigurationElement Archiving => (ArchivingConfigurationElement)this["archiving"];
    }
}
