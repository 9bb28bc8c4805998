/*
 * Declares the WCF contract for managing people and identity data: default partner and user
 * settings, user import synchronizations, local users, owned domains, trusted partner domains and
 * addresses, X.509 certificates and PGP keys including quarantine approval, domain trust, partner
 * trust levels and partner passwords. As in the monitoring contract, every operation is
 * request-reply, declares WebServiceInvocationFault as its typed fault and relies on
 * KnownTypesManager.GetKnownTypes for additional serializable types. A single interface-level
 * RequiredClaim names the manage claim on the peopleandidentities resource, and no operation here
 * adds its own. Most writes return void, so a fault is their only failure channel.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Brarebex.EvdaDor.IntranetServices.CertificateManagement;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Proxy;
using Brarebex.Net;
using Brarebex.EvdaDor.Trust;
using Brarebex.ServiceModel.Server;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Diese Schnittstelle bietet einen Web Service, mit dem auf EvdaDor-interne Personen- und Identitätsdaten
	/// lesend und schreibend zugegriffen werden kann.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType("GetKnownTypes", typeof(KnownTypesManager))]
	[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/peopleandidentities")]
	public interface IPeopleController
	{
		#region Global partners
		/// <summary>
		/// The read and write operations use the same GlobalPartnerSettings type, so a client can
		/// read the object, change it and send it back.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		GlobalPartnerSettings GetDefaultPartnerSettings();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetDefaultPartnerSettings(GlobalPartnerSettings settings);
		#endregion

		#region Users
		#region Import
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<UserImportConfiguration> GetUserSynchronizations();

		/// <summary>
		/// Removes synchronizations by Guid, whereas ExecuteSynchronization addresses one by name.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveUserSynchronizations(IList<Guid> ids);

		/// <summary>
		/// One call covers both adding and updating a list of configurations, and the contract has
		/// no separate create operation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateUserSynchronizations(IList<UserImportConfiguration> synchronizations);
		#endregion

		#region Default users
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		DefaultUserSettings GetDefaultUserSettings();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetDefaultUserSettings(DefaultUserSettings settings);
		#endregion

		#region Synchronization
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ExecuteSynchronization(string name);
		#endregion

		#region Active Directory groups
		/// <summary>
		/// Returns a list of GroupReference entries, so callers must handle zero, one or many
		/// matches for a single search.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<GroupReference> ResolveActiveDirectoryGroupByAnrSearch(AnrSearchInfo anrSearchInfo);
		#endregion
		#endregion

		#region Local users
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<LocalUser> GetLocalUsers(LocalUserFilter filter);

		/// <summary>
		/// Key updates travel as a separate MailAddressUpdateInfo sequence beside the user record,
		/// and UpdateLocalUser takes the same shape.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddLocalUser(LocalUser user, IEnumerable<MailAddressUpdateInfo> keyUpdateInfos);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveLocalUsers(IList<Guid> ids);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void UpdateLocalUser(LocalUser user, IEnumerable<MailAddressUpdateInfo> keyUpdateInfos);
		#endregion

		#region Owned Domains
		/// <summary>
		/// Owned domains are added and removed as plain domain-name strings but changed through
		/// UpdateOwnedDomain with a DomainUpdateInfo.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOwnedDomains(IList<string> ownedDomains);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveOwnedDomains(IList<string> ownedDomains);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<OwnedDomain> GetOwnedDomains();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		MailAddressDetails GetDetailsForMailAddress(EmailAddress address);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void UpdateOwnedDomain(DomainUpdateInfo updateInfo);
		#endregion

		#region Gateway configuration
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<PublicDomainEntrySummary> GetTrustedPartnerDomains(DomainCertificateFilter domainFilter);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		EmailAddress GetInternalAddressForExternalAddressOrNull(EmailAddress address);

		/// <summary>
		/// Partner domains are removed by name strings, whereas RemoveTrustedPartnerAddresses below
		/// removes partner addresses by EmailAddress values.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveTrustedPartnerDomains(IList<string> domainNames);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<TrustedPartnerAddressDetails> GetTrustedPartnerAddressDetails(EmailCertificateFilter emailCertificateFilter);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveTrustedPartnerAddresses(IList<EmailAddress> addresses);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateTrustedPartnerAddress(MailAddressUpdateInfo updateInfo);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void UpdateTrustedPartnerDomain(DomainUpdateInfo updateInfo);

		/// <summary>
		/// All three parameters carry the JetBrains NotNull hint, which is not checked at runtime
		/// or by WCF, and the inbound and outbound sets are replaced together in one call.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void UpdateTrustedPartnerDomainContentFilterSet(
			[NotNull] string domain,
			[NotNull] ContentFilterSetReference inboundContentFilterSet,
			[NotNull] ContentFilterSetReference outboundContentFilterSet);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		TrustedPartnerDomainDetails GetTrustedPartnerDomainDetails(string domain);

		/// <summary>
		/// Returns only a bool, and GetTrustedPartnerDomainDetails supplies the configured data
		/// itself.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		bool IsTrustedPartnerDomainConfigured(string domain);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		bool IsTrustedPartnerAddressConfigured(EmailAddress address);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddTrustedPartnerDomain(PartnerDomainCreationInfo info);
		#endregion

		#region Crypto management

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		ScopedResponse<SerializedKeyEntry> GetCertificates(CertificateFilter filter);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		SerializedKeyEntry GetCertificateByThumbprint(string thumbnail);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveCertificates(IList<string> certificateThumbprints);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<CertificateSummary> GetCertificateSummariesByFilter(CertificateSearchFilter filter);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<PgpKeySummary> GetPgpKeySummariesByFilter(PgpKeySearchFilter filter);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemovePgpKeys(IList<string> pgpKeyThumbprints);

		/// <summary>
		/// Certificates are imported as SerializedKeyEntry values, the same type that
		/// GetCertificates and GetCertificateByThumbprint return.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ImportCertificates(IList<SerializedKeyEntry> certificates);

		/// <summary>
		/// WCF enumerates an IEnumerable result while serializing the reply, after the method body
		/// has returned, so any deferred work in that sequence runs at that point.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IEnumerable<CertificateTestResult> TestCertificate(string thumbprint, string gatewayRoleId);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ImportPgpKeys(IList<SerializedPgpKey> keys);

		/// <summary>
		/// PGP keys are exported as SerializedPgpKey, the type that ImportPgpKeys accepts, and both
		/// export operations take one KeyExportInfo.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<SerializedPgpKey> ExportPgpKeys(KeyExportInfo info);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ExportedCertificateEntry> ExportCertificates(KeyExportInfo info);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void UpdatePgpKey(string thumbprint, IList<EmailAddressWithDisplayName> associatedMailAddresses);
		
		/// <summary>
		/// Paged by offset and count integers, as GetReportableMailAddresses is in the monitoring
		/// contract.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<PgpKeySummary> GetQuarantinedPgpKeys(int offset, int count);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<CertificateSummary> GetQuarantinedCertificates(int offset, int count);

		/// <summary>
		/// One KeyType applies to the whole thumbprint list, so certificates and PGP keys have to
		/// be rejected or approved in separate calls.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RejectCryptographicKeys(IList<string> thumbprints, KeyType keyType);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ApproveCryptographicKeys(IList<string> thumbprints, KeyType keyType);
		#endregion

		#region Group trust
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateDomainTrust(DomainTrustUpdateInfo updateInfo);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void AddOrUpdateDomainTransportSecurity(DomainTransportSecurityUpdateInfo updateInfo);
		#endregion

		/// <summary>
		/// Looks up one user by a name string, whereas GetLocalUsers takes a LocalUserFilter.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		LocalUser GetLocalUser(string userName);

		/// <summary>
		/// Beside the trust level and gravity, takes three nullable values, and a null is sent as
		/// nil so the caller can leave validFrom and either conditional integer unset.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetTrustLevelForPartnerAddresses(
			IEnumerable<EmailAddress> localAddresses,
			IEnumerable<EmailAddress> externalAddresses,
			int trustLevel,
			int gravity,
			DateTime? validFrom,
			int? ifTrustLevelSmallerThan,
			int? ifTrustLevelGreaterThan);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveTrustLevelForPartnerAddresses(IEnumerable<EmailAddress> localAddresses, IEnumerable<EmailAddress> externalAddresses);

		/// <summary>
		/// Query counterpart that takes the same pair of address sequences as the set and remove
		/// operations above.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IEnumerable<PartnerAddressTrust> GetTrustLevelForPartnerAddresses(IEnumerable<EmailAddress> localAddresses, IEnumerable<EmailAddress> externalAddresses);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IEnumerable<EmailAddress> GetAddressesForUndecryptableSymmetricEncryptionPasswords();

		/// <summary>
		/// The password travels as a plain string parameter in the message body, so its protection
		/// in transit depends on the binding's transport or message security.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IEnumerable<EmailAddress> RepairPartnerPasswords(IEnumerable<EmailAddress> addresses, string password);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ResetPartnerPasswords(IEnumerable<EmailAddress> addresses);

		/// <summary>
		/// Parameterless and void, so the caller learns of a failure only through a fault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RedoDomainTrustMaintenance();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void PublishCertificates(IEnumerable<string> certificateThumbprints);

		/// <summary>
		/// Only domain carries the NotNull hint, so static analysis does not flag a null
		/// urlProtection.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void SetPartnerDomainUrlProtectionSettings(
			[NotNull] string domain,
			UrlProtectionSettings urlProtection);
	}
}
