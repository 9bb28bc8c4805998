/*
 * Carries the whole Web Portal configuration to every portal role in one message. Each role
 * applies all of the values at once. The constructor stores each argument unchanged, and the
 * properties are read-only after that.
 */
using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The whole Web Portal configuration, sent to the web portal roles so each applies it.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class PortalConfigurationUpdateReplicationArtifact : ReplicationArtifact
    {
        /// <summary>
        /// No argument is checked or copied. Null URLs and a null secret are stored as given.
        /// </summary>
        public PortalConfigurationUpdateReplicationArtifact(
            Uri externalServerUrl,
            Uri internalServerUrl,
            bool isPasswordManagementEnabled,
            bool isPdfReplyEnabled,
            bool avoidAttachmentsInPdfMail,
            bool isLargeFileTransferEnabled,
            TimeSpan defaultFileLifeTime,
            string sharedSecret,
            bool useCyrenAntivirus,
            PdfMailPasswordStrength passwordStrength,
            bool storeEncryptionKeysForQuarantinedFiles,
            bool areMailsWithoutInvitationEnabled,
            WebPortalUploadUrl uploadUrlType)
        {
            ExternalServerUrl = externalServerUrl;
            InternalServerUrl = internalServerUrl;
            IsPasswordManagementEnabled = isPasswordManagementEnabled;
            IsPdfReplyEnabled = isPdfReplyEnabled;
            AvoidAttachmentsInPdfMail = avoidAttachmentsInPdfMail;
            IsLargeFileTransferEnabled = isLargeFileTransferEnabled;
            // TimeSpan, so any length, including zero or negative, is accepted as passed.
            DefaultFileLifeTime = defaultFileLifeTime;
            // The secret is held as plain text on the artifact.
            SharedSecret = sharedSecret;
            UseCyrenAntivirus = useCyrenAntivirus;
            // PasswordStrength and UploadUrlType are enum values stored without a range check.
            PasswordStrength = passwordStrength;
            StoreEncryptionKeysForQuarantinedFiles = storeEncryptionKeysForQuarantinedFiles;
            AreMailsWithoutInvitationEnabled = areMailsWithoutInvitationEnabled;
            UploadUrlType = uploadUrlType;
        }

        public Uri ExternalServerUrl { get; }

        public Uri InternalServerUrl { get; }

        public bool IsPasswordManagementEnabled { get; }

        public bool IsPdfReplyEnabled { get; }

        public bool AvoidAttachmentsInPdfMail { get; }

        public bool IsLargeFileTransferEnabled { get; }

        public TimeSpan DefaultFileLifeTime { get; }

        public string SharedSecret { get; }

        public bool UseCyrenAntivirus { get; }

        public PdfMailPasswordStrength PasswordStrength { get; }

        public bool StoreEncryptionKeysForQuarantinedFiles { get; }

        public bool AreMailsWithoutInvitationEnabled { get; }

        /// <summary>
        /// Set together with the other values, so receivers always see a full snapshot of the
        /// configuration.
        /// </summary>
        public WebPortalUploadUrl UploadUrlType { get; }
    }
}
