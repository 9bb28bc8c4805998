/*
 * Gateway-role OpenKeys service that builds lookup and publish URLs from a configuration section
 * and turns failed certificate publish requests into an administrator mail. The constructor opens
 * or creates that section and subscribes to two replication artefact types. Replicated
 * configuration overwrites the section's OpenKeys values, which GetLookupUrl and GetPublishUrl
 * read on every call. Replicated publish failures are converted and passed to
 * SendAdministrativeNotification, which renders a Razor template and hands the mail to the
 * notification configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.AntiSpam;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Text;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	[UsedImplicitly]
	public class OpenKeysGatewayRoleService : OpenKeysService
	{
		/// <summary>
		/// Shared by the URL getters and the configuration-update handler, so a replicated update
		/// changes the URLs returned by later calls.
		/// </summary>
		private readonly CryptographicKeyLookupServiceConfigurationSection _Configuration;
		private readonly Lazy<ITemplateService> _TemplateService;
		private readonly Lazy<IUserNotificationConfiguration> _UserNotificationConfiguration;

		public OpenKeysGatewayRoleService([NotNull] IConfigurationManager configurationManager, [NotNull] IReplicationService replicationService, [NotNull] ILicenseService licenseService, [NotNull] IDiagnosticsService diagnosticsService, [NotNull] Lazy<ITemplateService> templateService, [NotNull] Lazy<IUserNotificationConfiguration> userNotificationConfiguration)
			: base(licenseService, diagnosticsService)
		{
			_TemplateService = templateService ?? throw new ArgumentNullException(nameof(templateService));
			_UserNotificationConfiguration = userNotificationConfiguration ?? throw new ArgumentNullException(nameof(userNotificationConfiguration));
			// Open returning null means the section does not exist yet, so it is created to keep
			// _Configuration non-null.
			_Configuration = CryptographicKeyLookupServiceConfigurationSection.Open(configurationManager) ?? CryptographicKeyLookupServiceConfigurationSection.Create(configurationManager);

			// SubscribeTo returns the service, so both subscriptions chain on one instance; each
			// handler returns the ids of the artefacts it handled.
			replicationService.SubscribeTo<OpenKeysFailedCertificatePublishRequestReplicationArtefact>(ProcessFailedCertificatePublishRequestReplicationArtefacts)
			                  .SubscribeTo<OpenKeysConfigurationReplicationArtifact>(ProcessConfigurationUpdate);
		}

		private IEnumerable<Guid> ProcessFailedCertificatePublishRequestReplicationArtefacts(ReplicationData<OpenKeysFailedCertificatePublishRequestReplicationArtefact> data)
		{
			// Lazy query; it runs when SendAdministrativeNotification enumerates it. An OpenKeys
			// error object is built only when an error code is present, otherwise the request
			// carries null.
			IEnumerable<FailedCertificatePublishRequest> requests = data.Artefacts
			                                                            .Select(x => x.Artifact)
			                                                            .Select(x =>
			                                                                    {
				                                                                    return new FailedCertificatePublishRequest(x.Certificate, x.HttpStatusCode, x.HttpStatusDescription,
				                                                                                                               x.OpenKeysErrorCode.HasValue
					                                                                                                               ? new PublishCertificateError(x.OpenKeysErrorCode.Value, x.OpenKeysCertificateErrors)
					                                                                                                               : null);
			                                                                    });
			
			SendAdministrativeNotification(requests);

			// Every artefact id in the batch is reported as handled, whatever the notification
			// did.
			return data.Artefacts.Select(x => x.Id);
		}

		/// <summary>
		/// Iterator method: the assignments run only as the caller enumerates the returned ids.
		/// With several artefacts in one batch, the last one enumerated leaves its values in place.
		/// </summary>
		private IEnumerable<Guid> ProcessConfigurationUpdate(ReplicationData<OpenKeysConfigurationReplicationArtifact> data)
		{
			foreach (ArtifactInfo<OpenKeysConfigurationReplicationArtifact> artifact in data.Artefacts)
			{
				_Configuration.OpenKeys.UseOpenKeysLookup = artifact.Artifact.UseOpenKeysLookup;
				_Configuration.OpenKeys.LookupUrlFormat = artifact.Artifact.LookupUrlFormat;
				_Configuration.OpenKeys.PublishUrl = artifact.Artifact.PublishUrl;

				yield return artifact.Id;
			}
		}

		protected override void SendAdministrativeNotification(IEnumerable<FailedCertificatePublishRequest> failedRequests)
		{
			if (failedRequests == null) throw new ArgumentNullException(nameof(failedRequests));

			// The error fields use null-conditional access because requests without an OpenKeys
			// error carry null there.
			OpenKeysPublishCertificateErrorCollectionModel model = new OpenKeysPublishCertificateErrorCollectionModel(failedRequests.Select(x =>
			                                                                                                                               {
				                                                                                                                               return new OpenKeysPublishCertificateErrorModel(x.Certificate, x.HttpStatusCode, x.HttpStatusDescription, x.OpenKeysError?.Code, x.OpenKeysError?.CertificateErrors);

			                                                                                                                               })
			                                                                                                  .ToList());

			// Relative resource names from the template are resolved against the template
			// service's TemplatePath.
			MailBuilder builder = _TemplateService.Value.GetRazorTemplate<OpenKeysPublishCertificateErrorCollectionModel>("OpenKeysPublishCertificateError", model)
			                                      .CreateMailBuilder(s => Path.Combine(_TemplateService.Value.TemplatePath, s));

			// The returned task is not awaited, so this method returns before the mail is sent.
			_UserNotificationConfiguration.Value.SendAdministrativeNotificationAsync(builder);
		}

		protected override string GetLookupUrl(Brarebex.Net.EmailAddress address)
		{
			return string.Format(_Configuration.OpenKeys.LookupUrlFormat, address.Domain, address.LocalPart);
		}

		protected override string GetPublishUrl()
		{
			return _Configuration.OpenKeys.PublishUrl;
		}
	}
}
