using System;
using System.Collections.Generic;
using System.Net;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.AntiSpam;
using Brarebex.EvdaDor.Archiving;
using Brarebex.EvdaDor.Archiving.Elements;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Cyren;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Security.PublicKeyLookup;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
    /// <summary>
    /// Defines a service contract for configuring mail gateway behavior and components.
    /// </summary>
    public interface IMailGatewayConfigurationService : IMailRoutingConfigurationService
    {
        /// <summary>
        /// Gets a collection of configured corporate mail servers.
        /// </summary>
        ICorporateMailServerCollection CorporateMailServers { get; }

        /// <summary>
        /// Gets a collection of configured text message providers.
        /// </summary>
        ITextMessageProviderCollection TextMessageProviders { get; }

        /// <summary>
        /// Gets a collection of configured processing instructions.
        /// </summary>
        IProcessingInstructionCollection ProcessingInstructions { get; }

        /// <summary>
        /// Gets a facet to manage DKIM keys.
        /// </summary>
        IDkimKeyConfiguration DkimKeys { get; }

        /// <summary>
        /// Gets the notification configuration of this EvdaDor instance.
        /// </summary>
        /// <returns>
        /// Returns a configuration element instance that describes the current settings.
        /// </returns>
        MailNotificationConfigurationElement GetNotificationConfiguration();

        /// <summary>
        /// Adds the <paramref name="configuration"/>.
        /// If the entry does already exist it is updated to the new values.
        /// </summary>
        void AddOrUpdateDomainAdministrativeAddressConfiguration([NotNull] DomainAdministrativeAddressConfigurationElement configuration);

        /// <summary>
        /// Gets the mails on hold configuration of this EvdaDor instance.
        /// </summary>
        /// <returns>
        /// Returns a configuration element instance that describes the current settings.
        /// </returns>
        MailsOnHoldConfigurationElement GetMailsOnHoldConfiguration();

        /// <summary>
        /// Sets the mails on hold configuration of this EvdaDor instance.
        /// </summary>
        /// <param name="configuration">The configuration to set.</param>
        void SetMailsOnHoldConfiguration(MailsOnHoldConfigurationElement configuration);

        /// <summary>
        /// Adds or updates a public LDAP configuration in this EvdaDor instance.
        /// </summary>
        /// <param name="connection">The connection to add or update.</param>
        void AddOrUpdatePublicLdapConnection(PublicLdapDirectoryConnectionConfigurationElement connection);

        /// <summary>
        /// Sets the Use Open Keys Lookup configuration in this EvdaDor instance.
        /// </summary>
        void UpdateUseOpenKeysLookup(bool useOpenKeysLookup);

        /// <summary>
        /// Sets the Use Open Keys configuration in this EvdaDor instance.
        /// </summary>
        void UpdateOpenKeysConfiguration(OpenKeysConfigurationElement openKeysConfiguration);

        /// <summary>
        /// Gets the Use Open Keys configuration in this EvdaDor instance.
        /// </summary>
        OpenKeysConfigurationElement GetOpenKeysConfiguration();

        /// <summary>
        /// Gets a facet to manage LDAP directories that contain public keys.
        /// </summary>
        /// <returns>A readable facet to manage public LDAP directories.</returns>
        PublicLdapConnections GetPublicLdapConnections();

        /// <summary>
        /// Removes the public LDAP connections with the specified <paramref name="ids"/>.
        /// </summary>
        /// <param name="ids">Ids of the connections to remove.</param>
        void RemovePublicLdapConnections(IEnumerable<string> ids);

        /// <summary>
        /// Updates the user notification status of the specified LDAP connections.
        /// </summary>
        /// <param name="ids">Ids of the LDAP connections.</param>
        /// <param name="areEnabled">New user notification status.</param>
        void UpdateUserNotificationsStatus(IEnumerable<string> ids, bool areEnabled);

        /// <summary>
        /// Gets the level of trust configured in this EvdaDor instance.
        /// </summary>
        /// <returns>
        /// Returns a configuration element instance that describes the current settings.
        /// </returns>
        LevelOfTrustConfigurationElement GetLevelOfTrustConfiguration();

        /// <summary>
        /// Sets the level of trust configured in this EvdaDor instance.
        /// </summary>
        /// <param name="configuration">The configuration to set.</param>
        void SetLevelOfTrustConfiguration(LevelOfTrustConfigurationElement configuration);

        /// <summary>
        /// Gets the SMTP protocol configured in this EvdaDor instance.
        /// </summary>
        /// <returns>
        /// Returns a configuration element instance that describes the current settings.
        /// </returns>
        SmtpProtocolConfigurationElement GetSmtpProtocolConfiguration();

        /// <summary>
        /// Sets the SMTP protocol configured in this EvdaDor instance.
        /// </summary>
        /// <param name="configuration">The configuration to set.</param>
        void SetSmtpProtocolConfiguration(SmtpProtocolConfigurationElement configuration);

        /// <summary>
        /// Gets the inspection report settings configured in this EvdaDor Gateway instance.
        /// </summary>
        /// <returns>
        /// Returns a configuration element instance that describes the current settings.
        /// </returns>
        InspectionReportConfigurationElement GetInspectionReportConfiguration();

        /// <summary>
        /// Sets the inspection report settings configured in this EvdaDor Gateway instance.
        /// </summary>
        /// <param name="configuration">The configuration to set.</param>
        void SetInspectionReportConfiguration(
            InspectionReportConfigurationElement configuration);

        /// <summary>
        /// Gets the DigiSeal connection settings of this EvdaDor instance.
        /// </summary>
        /// <returns>
        /// Returns a configuration element instance that describes the current settings.
        /// </returns>
        DigiSealConnectionConfigurationElement GetDigiSealConfiguration();

        /// <summary>
        /// Sets the DigiSeal connection setting of this EvdaDor instance.
        /// </summary>
        /// <param name="configuration">The configuration to set.</param>
        void SetDigiSealConnectionConfiguration(
            DigiSealConnectionConfigurationElement configuration);

        /// <summary>
        /// Gets all rules stored in the configuration of this EvdaDor instance.
        /// </summary>
        /// <returns>A list of rules of this EvdaDor instance.</returns>
        IEnumerable<RuleConfigurationElement> GetRules();

        /// <summary>
        /// Generates the standard rules in this EvdaDor instance.
        /// </summary>
        /// <param name="createRuleBehavior">Specifies, whether rules with already existing names should be
        /// created or not and specifies whether existing rules should be replaced or not.</param>
        /// <param name="features">Defines which standard rules should be created.</param>
        void GenerateStandardRules(CreateRuleBehavior createRuleBehavior, StandardRuleFeatures features);

        /// <summary>
        /// Reorders the rules in this EvdaDor instance. They will be sorted into the configured array order.
        /// </summary>
        /// <param name="newIndices">Array that contains the new indices (array element 0 should contain the new indexed for rule 
        /// that currently has index 0).</param>
        void ReorderRules(int[] newIndices);

        /// <summary>
        /// Adds a rule to the configuration of this EvdaDor instance.
        /// if the entry does already exist it is updated to the new values.
        /// </summary>
        /// <param name="rule">The Rule to add.</param>
        void AddOrUpdateRule(RuleConfigurationElement rule);

        /// <summary>
        /// Removes the rules with the specified ids from the configuration of this EvdaDor instance.
        /// </summary>
        /// <param name="ids">Ids of the rules to remove.</param>
        void RemoveRules(IEnumerable<Guid> ids);

        /// <summary>
        /// Gets all archive connections.
        /// </summary>
        /// <returns>A list of all available archive connections.</returns>
        IEnumerable<ArchiveConnectionConfigurationElement> GetArchiveConnectionConfigurations();

        /// <summary>
        /// Removes all archive connections with the specified name.
        /// </summary>
        /// <param name="names">All archive connections with the specified name should be removed.</param>
        void RemoveArchiveConnections(IEnumerable<string> names);

        /// <summary>
        /// Gets all the known property keys that are available for archive configurations.
        /// </summary>
        /// <returns>returns all the known property keys that are available for archive configurations.</returns>
        IEnumerable<string> GetAvailableArchiveProperties();

        /// <summary>
        /// Adds an archive connection.
        /// </summary>
        void AddArchiveConnectionConfiguration(ArchiveConnectionConfigurationElement configuration);

        /// <summary>
        /// Updates the specified archive connection with the values specified in the <see cref="ConfigurationElement"/>.
        /// </summary>
        /// <param name="id">Id of the configuration to update.</param>
        /// <param name="configuration">Settings that will be applied.</param>
        void UpdateArchiveConnectionConfiguration(string id, ArchiveConnectionConfigurationElement configuration);

        /// <summary>
        /// Sets the SMTP host name of the specified target (i.e. smart host or EvdaDor Gateway).
        /// </summary>
        /// <param name="target">Specified on which host the name should be set.</param>
        /// <param name="name">Name that should be set.</param>
        void SetSmtpHostName(string target, string name);

        /// <summary>
        /// Gets the name the local host will use when establishing a SMTP conversation with the target
        /// host given as <paramref name="target"/> or <c>NULL</c> if no such name is configured.
        /// </summary>
        /// <param name="target">The target host name for which to get the sender name used by
        /// this host for SMTP conversations.</param>
        string GetSmtpHostNameOrNull(string target);

        /// <summary>
        /// Gets all network addresses of this computer grouped by DNS domain name suffixes.
        /// </summary>
        /// <returns>All network addresses of this computer grouped by DNS domain name suffixes.</returns>
        IDictionary<string, IEnumerable<IPAddress>> GetGatewayRoleNetworkAddresses();

        /// <summary>
        /// Removes the administrative addresses of the given domains.
        /// </summary>
        /// <param name="domains">Domains whose administrative addresses should be removed.</param>
        void RemoveAdministrativeAddresses(IEnumerable<string> domains);

        /// <summary>
        /// Stores a global administrative address replacing the old one.
        /// </summary>
        /// <param name="config">administrative address configuration to store.</param>
        void SetGlobalAdministrativeAddress(GlobalAdministrativeAddressConfigurationElement config);

        /// <summary>
        /// Gets the SMTP logging configuration.
        /// </summary>
        SmtpLoggingConfiguration GetSmtpLoggingConfiguration();

        /// <summary>
        /// Sets the SMTP logging configuration.
        /// </summary>
        void SetSmtpLoggingConfiguration(SmtpLoggingConfiguration configuration);

        /// <summary>
        /// Gets the mail gateway headers configuration.
        /// </summary>
        MailGatewayHeadersConfigurationElement GetMailGatewayHeadersConfiguration();

        /// <summary>
        /// Sets the mail gateway headers configuration.
        /// </summary>
        void SetMailGatewayHeadersConfiguration(MailGatewayHeadersConfigurationElement config);

        /// <summary>
        /// Reports a Cyren AS false positive event.
        /// </summary>
        System.Threading.Tasks.Task ReportCyrenFalsePositiveAsync(string referenceId, string messageId, DateTime sent, CyrenFalsePositiveType type);
    }
}
