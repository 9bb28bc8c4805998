using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using InfiniTec.ServiceModel.Server;
using JetBrains.Annotations;
using Brarebex.EvdaDor.ConnectedServices;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ProxySystem;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Theme;
using Brarebex.EvdaDor.TextMessaging;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Addins;
using Brarebex.EvdaDor.WebServices.Archiving;
using Brarebex.EvdaDor.WebServices.Proxy;
using Brarebex.EvdaDor.WebServices.Rules;
using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents an interface offering access to service configuration.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType("GetKnownTypes", typeof(KnownTypesManager))]
	[RequiredClaim(WellKnownIdentityClaimTypes.Manage, WellKnownIdentityResources.Configuration)]
	public interface IConfigurationController
	{
		/// <summary>
		/// Changes the name of a gateway role connection.
		/// </summary>
		/// <param name="configuration"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void UpdateGatewayRoleConnection(GatewayRoleNameConfiguration configuration);

		/// <summary>
		/// Adds a forwarding IP gateway.
		/// </summary>
		/// <param name="connections"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddGatewayRoleConnection(ServiceRoleConnection connections);

		/// <summary>
		/// Removes one or more forwarding gateways.
		/// </summary>
		/// <param name="connectionIds"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveGatewayRoleConnections(IEnumerable<string> connectionIds);

		/// <summary>
		/// Synchronizes one or more forwarding gateways.
		/// </summary>
		/// <param name="connectionIds"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ResynchronizeGatewayRoleConnections(IEnumerable<string> connectionIds);

		/// <summary>
		/// Synchronizes one or more web roles.
		/// </summary>
		/// <param name="connectionIds"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ResynchronizeWebRoleConnections(IEnumerable<string> connectionIds);

		/// <summary>
		/// Returns all forwarding IP gateways of this installation.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ServiceRoleConnection> GetGatewayRoleConnections();

		/// <summary>
		/// Returns the content filtering sets of this installation.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.Environment)]
		ContentFilteringConfiguration GetContentFilterSets();

		/// <summary>
		/// Retrieves the configured AD groups for automatic user import.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<GroupReference> GetGroupsFromAutomaticUserImport();

		/// <summary>
		/// Adds or updates a content filter set.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="filterSet"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateContentFilterSet(string name, ContentFilterSet filterSet);

		/// <summary>
		/// Removes one or more content filter sets.
		/// </summary>
		/// <param name="names"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveContentFilterSets(IEnumerable<string> names);

		/// <summary>
		/// Return all content filter actions.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.Environment)]
		IList<ContentFilterAction> GetContentFilterActions();

		/// <summary>
		/// Adds or Updates a content filter action.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="action"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateContentFilterAction(string name, ContentFilterAction action);

		/// <summary>
		/// Deletes a content filter action.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="replacementName"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveContentFilterAction(string name, string replacementName);


		/// <summary>
		/// Adds a Web Role Connection.
		/// </summary>
		/// <param name="connection"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddWebRoleConnection(WebRoleConnection connection);

		/// <summary>
		/// Deletes Web Role Connections.
		/// </summary>
		/// <param name="connectionIds"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveWebRoleConnections(IEnumerable<string> connectionIds);

		/// <summary>
		/// Returns a list of all fully configured web role connections.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<WebRoleConnection> GetWebRoleConnections();

		/// <summary>
		/// Gets the configured retention settings
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		RetentionSettings GetRetentionSettings();

		/// <summary>
		/// Sets the retention settings.
		/// </summary>
		/// <param name="retentionSettings"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetRetentionSettings([NotNull] RetentionSettings retentionSettings);

		/// <summary>
		/// Adds or updates an allowed relay server.
		/// </summary>
		/// <param name="relayServers"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateAllowedRelayServer(IList<CorporateMailServer> relayServers);

		/// <summary>
		/// Removes one or more allowed relay servers.
		/// </summary>
		/// <param name="ids"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveAllowedRelayServers(IList<string> ids);

		/// <summary>
		/// Returns all corporate mail servers.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<CorporateMailServer> GetAllowedRelayServers();

		/// <summary>
		/// Retrieves all configured text message providers.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<TextMessageProviderConfiguration> GetTextMessageProviders();

		/// <summary>
		/// Adds or updates a text messaging profile.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="profileConfiguration"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateTextMessageProvider(string name, TextMessageProviderConfiguration profileConfiguration);

		/// <summary>
		/// Removes one or more text message providers.
		/// </summary>
		/// <param name="profileNames"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveTextMessageProviders(IList<string> profileNames);

		/// <summary>
		/// Configures the level of trust settings.
		/// </summary>
		/// <param name="configuration"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetLevelOfTrustConfiguration(LevelOfTrustConfiguration configuration);

		/// <summary>
		/// Retrieves the level of trust settings.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		LevelOfTrustConfiguration GetLevelOfTrustConfiguration();

		/// <summary>
		/// Configure the smtp protocol settings
		/// </summary>
		/// <param name="smtpProtocolSettings"></param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetSmtpProtocolSettings(SmtpProtocolSettings smtpProtocolSettings);

		/// <summary>
		/// Retrieves the smtp protocol settings.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        SmtpProtocolSettings GetSmtpProtocolSettings();

        /// <summary>
        /// Retrieves a list of configured databases.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        ScopedResponse<DatabaseInfo> GetDatabaseConnections();

        /// <summary>
        /// Tests a database connection.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        ScopedResponse<DatabaseTestResult> CheckDatabaseAccess(ScopedRequest<DatabaseConfigurationInfo> configuration);

        /// <summary>
        /// Replaces or updates the currently configured database.
        /// </summary>
        /// <param name="info"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void ReplaceOrUpdateDatabase(ScopedRequest<RebuildDatabaseInfo> info);

        /// <summary>
        /// Retrieves the inspection report configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        InspectionReportConfiguration GetInspectionReportConfiguration();

        /// <summary>
        /// Configures the inspection report configuration.
        /// </summary>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetInspectionReportConfiguration(InspectionReportConfiguration configuration);

        /// <summary>
        /// Configures the DigiSeal service connection.
        /// </summary>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetDigiSealServiceConnection(DigiSealConnectionInfo configuration);

        /// <summary>
        /// Retrieves the currently configured DigiSeal service connection.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        DigiSealConnectionInfo GetDigiSealServiceConnection();

        /// <summary>
        /// Gets a list of processing instructions descriptors.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        ProcessingInstructionsConfiguration GetProcessingInstructionDescriptors();

        /// <summary>
        /// Configures the list of all processing instructions descriptors.
        /// </summary>
        /// <param name="descriptors"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetProcessingInstructionDescriptors(IList<ProcessingInstructionDescriptor> descriptors);

        /// <summary>
        /// Configures the separation character used for processing instruction tags.
        /// </summary>
        /// <param name="separationCharacter"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetProcessingInstructionSeparatorCharacter(ProcessingInstructionSeparationCharacterType separationCharacter);

        /// <summary>
        /// Creates a new receive connector configuration.
        /// </summary>
        /// <param name="receiveConnector"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddReceiveConnector(ReceiveConnector receiveConnector);

        /// <summary>
        /// Removes one or more receive connector configurations.
        /// </summary>
        /// <param name="idsToRemove"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveReceiveConnector(IList<string> idsToRemove);

        /// <summary>
        /// Updates a receive connectors configuration.
        /// </summary>
        /// <param name="connectorConfiguration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void UpdateReceiveConnector(ReceiveConnector connectorConfiguration);

        /// <summary>
        /// Gets all outbound send connectors.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<SendConnector> GetOutboundSendConnectors();

        /// <summary>
        /// Removes one or more send connectors.
        /// </summary>
        /// <param name="connectorIds"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveSendConnectors(IList<string> connectorIds);

        /// <summary>
        /// Adds a send connectors.
        /// </summary>
        /// <param name="sendConnector"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddSendConnector(SendConnector sendConnector);

        /// <summary>
        /// Updates a send connector.
        /// </summary>
        /// <param name="connector"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void UpdateSendConnector(SendConnector connector);

        /// <summary>
        /// Gets all configured receive connectors.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<ReceiveConnector> GetReceiveConnectors();

        /// <summary>
        /// Sets the inbound delivery configuration.
        /// </summary>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetInboundDeliveryConfiguration(LocalDelivery configuration);

		/// <summary>
		/// Retrieves the local delivery configuration
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.LocalDeliveryConfiguration)]
		LocalDeliveryConfiguration GetLocalDeliveryConfiguration();

        /// <summary>
        /// Gets the Mentana Claimsoft service configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        MentanaClaimsoftServiceConfiguration GetMentanaClaimsoftServiceConfiguration();

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetMentanaClaimsoftServiceConfiguration(MentanaClaimsoftServiceConfiguration configuration);

        /// <summary>
        /// Gets the available bulk mailboxes.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<string> GetMentanaClaimsoftServiceMailboxNames();

        /// <summary>
        /// Queries the rule configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<WebServices.Rules.Rule> GetRuleConfiguration();

        /// <summary>
        /// Updates or adds a rule.
        /// </summary>
        /// <param name="changedRule"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddOrUpdateRule(WebServices.Rules.Rule changedRule);

        /// <summary>
        /// Removes one or more rules.
        /// </summary>
        /// <param name="ids"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveRules(IEnumerable<Guid> ids);

        /// <summary>
        /// Reorders rules.
        /// </summary>
        /// <param name="newIndexes"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void ReorderRules(int[] newIndexes);

        /// <summary>
        /// Generates standard rules.
        /// </summary>
        /// <param name="createRuleBehavior"></param>
        /// <param name="features"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void GenerateStandardRules(CreateRuleBehavior createRuleBehavior, StandardRuleFeatures features);

        /// <summary>
        /// Retrieves all configured archive connections.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<ArchiveConnectionConfiguration> GetArchiveConnections();

        /// <summary>
        /// Adds or updates a archive connection.
        /// </summary>
        /// <param name="connection"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddOrUpdateArchiveConnection(ArchiveConnectionConfiguration connection);

        /// <summary>
        /// Removes archive connections.
        /// </summary>
        /// <param name="names"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveArchiveConnections(string[] names);

        /// <summary>
        /// Retrieves a list of all possible property names for GatewayRoles.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        string[] GetAvailableGatewayRoleArchivePropertyNames();

        /// <summary>
        /// Retrieves a list of all possible property names for a specific archive system.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="profile"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        string[] GetAvailableArchiveSystemPropertyNames(ArchiveConnectionConfiguration connection, SimpleArchiveProfileConfiguration profile);

        /// <summary>
        /// Retrieves all available addins.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        AddinModulesConfiguration GetAvailableAddinModules();

        /// <summary>
        /// Returns all addresses of the current computer.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        ScopedResponse<IList<IPAddress>> GetNetworkAddresses();

        /// <summary>
        /// Returns all user notifications.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        Dictionary<string, bool> GetUserNotifications();

        /// <summary>
        /// Returns all administrative addresses.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        AdministrativeAddresses GetAdministrativeAddresses();

        /// <summary>
        /// Adds or updates a new administrative address.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddOrUpdateAdministrativeAddress(string domain, AdministrativeAddressConfiguration configuration);

        /// <summary>
        /// Sets the global administrative address.
        /// </summary>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetGlobalAdministrativeAddress(AdministrativeAddressConfiguration configuration);

        /// <summary>
        /// Removes an administrative address.
        /// </summary>
        /// <param name="domains"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveAdministrativeAddresses(IEnumerable<string> domains);

        /// <summary>
        /// Sets a user notification configuration.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="areEnabled"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void UpdateUserNotificationsStatus(IList<string> ids, bool areEnabled);

        /// <summary>
        /// Gets the database configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        DatabaseInfo GetDatabaseConnectionInfo();

        /// <summary>
        /// Gets the web portal configuration.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        WebPortalConfiguration GetWebPortalConfiguration();

        /// <summary>
        /// Configures the web portal configuration.
        /// </summary>
        /// <param name="configuration"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void UpdateWebPortalConfiguration(WebPortalConfiguration configuration);

        /// <summary>
        /// Configures the web role storage location.
        /// </summary>
        /// <param name="location"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetWebRoleStorageLocation(WebRoleStorageLocation location);

        /// <summary>
        /// Gets the current mail gateway environment.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.Environment)]
        MailGatewayEnvironment GetMailGatewayEnvironment();

        /// <summary>
        /// Configures the TLS settings.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<ScopedResponseEntry<ExceptionDescription>> ConfigureTlsConfiguration(TlsSettings settings);

		/// <summary>
		/// Gets the current telekom.de mail providers.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<TelekomDeMailProvider> GetTelekomDeMailProviders();

		/// <summary>
		/// Adds or updates Telekom.de mail providers.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateTelekomDeMailProviders(string id, TelekomDeMailProviderConfiguration service);

		/// <summary>
		/// Removes a Telekom.de mail provider.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveTelekomDeMailProviders(IEnumerable<string> ids);

        /// <summary>
        /// Gets a list of all templates of the specified type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IEnumerable<string> GetTemplatesOfType(string type);

        /// <summary>
        /// Reads the theme settings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        TemplateThemeConfiguration GetThemeConfiguration();

        /// <summary>
        /// Writes the theme settings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetThemeConfiguration(TemplateThemeConfiguration configuration);

        /// <summary>
        /// Requests a new api key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        ApiKey CreateApiKey(string name, IEnumerable<Permission> claims);

        /// <summary>
        /// Removes an api key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveApiKey(IEnumerable<string> apiKeys);

        /// <summary>
        /// Gets the list of configured api keys.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IEnumerable<ApiKey> GetApiKeys();

        /// <summary>
        /// Grants a permission for the specified api key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void GrantPermission(string apiKey, IEnumerable<Permission> permissions);

        /// <summary>
        /// Revokes a permission for the specified api key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RevokePermissions(string apiKey, IEnumerable<Permission> permissions);

        /// <summary>
        /// Gets available api key permissions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IEnumerable<Permission> GetPermissions();

        /// <summary>
        /// Gets information about the web api configuration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim(WellKnownIdentityClaimTypes.Read, WellKnownIdentityResources.Environment)]
        WebApiConfiguration GetWebApiConfiguration();

        /// <summary>
        /// Updates the web api configuration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetWebApiConfiguration(WebApiConfiguration configuration);

        /// <summary>
        /// Sets the prefixes of the content filter sets.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetContentFilterSetPrefixes(string prefixForInboundMails, string prefixForOutboundMails);

        /// <summary>
        /// Decides whether to use the regular update channel or the fast update channel.
        /// </summary>
        /// <param name="useFastChannel"></param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetUpdateChannelConfiguration(bool useFastChannel);

        /// <summary>
        /// Gets the data service configuration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        SecureDataServiceConfiguration GetSecureDataServiceConfiguration();

        /// <summary>
        /// Applies the data service configuration.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetSecureDataServiceConfiguration(SecureDataServiceConfiguration configuration);

        /// <summary>
        ///     Sends an email notification about the fill grade of a database.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        System.Threading.Tasks.Task SendDatabaseFillGradeNotification(DatabaseFillGradeModel model);

        /// <summary>
        /// Generates a password.
        /// </summary>
        /// <returns>A generated password.</returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        PasswordWithHash GeneratePassword();
    }
}
