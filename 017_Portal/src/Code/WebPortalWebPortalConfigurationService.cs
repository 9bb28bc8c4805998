/*
 * Applies portal configuration received through replication and answers requests for it. The
 * constructor subscribes to two artefact kinds. An update artefact overwrites every server and
 * feature setting it carries. A request artefact triggers a broadcast of this service's current
 * values, built from the inherited configuration properties.
 */
using System.Collections.Generic;
using System.Linq;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.WebPortal;

using JetBrains.Annotations;

namespace Portal.Code
{
    internal class WebPortalWebPortalConfigurationService : WebPortalConfigurationService
    {
        private readonly IReplicationService _ReplicationService;

        public WebPortalWebPortalConfigurationService([NotNull] IReplicationService replicationService, [NotNull] IConfigurationManager configurationManager, IStorageService storageService)
            : base(configurationManager, storageService)
        {
            _ReplicationService = replicationService;

            _ReplicationService.SubscribeTo<PortalConfigurationUpdateReplicationArtifact>(ProcessPortalConfigurationUpdate)
                .SubscribeTo<RequestPortalConfigurationUpdateReplicationArtifact>(ReplicatePortalConfiguration);
        }

        /// <summary>
        /// This is an iterator, so settings change only while the caller enumerates the result.
        /// Each artefact overwrites all the fields it carries, so with several artefacts in a batch
        /// the last one enumerated wins.
        /// </summary>
        private IEnumerable<System.Guid> ProcessPortalConfigurationUpdate(ReplicationData<PortalConfigurationUpdateReplicationArtifact> artefacts)
        {
            foreach (var artefact in artefacts.Artefacts)
            {
                Configuration.Server.InternalUrl = artefact.Artifact.InternalServerUrl;
                Configuration.Server.ExternalUrl = artefact.Artifact.ExternalServerUrl;
                Configuration.Server.UploadUrlType = artefact.Artifact.UploadUrlType;

                Configuration.Features.IsPdfReplyEnabled = artefact.Artifact.IsPdfReplyEnabled;
                Configuration.Features.IsPasswordManagementEnabled = artefact.Artifact.IsPasswordManagementEnabled;
                Configuration.Features.IsLargeFileTransferEnabled = artefact.Artifact.IsLargeFileTransferEnabled;
                Configuration.Features.AvoidAttachmentsInPdfMail = artefact.Artifact.AvoidAttachmentsInPdfMail;
                Configuration.Features.DefaultFileLifeTime = artefact.Artifact.DefaultFileLifeTime;

                Configuration.Server.SharedSecret = artefact.Artifact.SharedSecret;

                Configuration.Features.UseCyrenAntivirus = artefact.Artifact.UseCyrenAntivirus;
                Configuration.Features.PasswordStrength = artefact.Artifact.PasswordStrength;

                Configuration.Features.StoreEncryptionKeysForQuarantinedFiles = artefact.Artifact.StoreEncryptionKeysForQuarantinedFiles;
                Configuration.Features.AreMailsWithoutInvitationEnabled = artefact.Artifact.AreMailsWithoutInvitationEnabled;
                        
                yield return artefact.Id;
            }
        }

        /// <summary>
        /// Unlike the update handler, this is not an iterator. The broadcast happens as soon as the
        /// method is called, and only the id projection is deferred.
        /// </summary>
        private IEnumerable<System.Guid> ReplicatePortalConfiguration(ReplicationData<RequestPortalConfigurationUpdateReplicationArtifact> data)
        {
            ReplicateConfiguration();

            return (data.Artefacts.Select(a => a.Id));
        }

        /// <summary>
        /// The arguments are positional and must follow the artifact constructor's order. That
        /// order differs from the assignment order in ProcessPortalConfigurationUpdate: external
        /// comes before internal URL, and password management before PDF reply. Swapping two
        /// same-typed arguments would still compile while sending the wrong values.
        /// </summary>
        private void ReplicateConfiguration()
        {
            _ReplicationService.Replicate(new PortalConfigurationUpdateReplicationArtifact(
                ExternalServerUrl,
                InternalServerUrl,
                IsPasswordManagementEnabled,
                IsPdfReplyEnabled,
                AvoidAttachmentsInPdfMail,
                IsLargeFileTransferEnabled,
                DefaultFileLifeTime,
                SharedSecret,
                UseCyrenAntivirus,
                PasswordStrength,
                StoreEncryptionKeysForQuarantinedFiles,
                AreMailsWithoutInvitationEnabled,
                UploadUrlType));
        }
    }
}
