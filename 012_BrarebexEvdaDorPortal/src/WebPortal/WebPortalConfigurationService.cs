/*
 * Exposes this role's Web Portal settings as read-only properties. The constructor opens the
 * role's configuration section once, or creates and registers an empty one when Open yields null,
 * so Configuration is set after construction. Each property then reads the server or feature value
 * from that section on every access.
 */
using System;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Portal.Storage;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Reads the Web Portal settings of this role from its configuration.
    /// </summary>
    public class WebPortalConfigurationService : IBasicWebPortalConfigurationService
    {
        public WebPortalConfigurationService([NotNull] IConfigurationManager configurationManager, IStorageService storageService)
        {
            // Create runs only when Open yields null, so a section that already exists is kept and
            // its values are the ones read.
            Configuration = WebPortalRoleConfigurationSection.Open(configurationManager) ?? WebPortalRoleConfigurationSection.Create(configurationManager);
        }

        /// <summary>
        /// Held for the lifetime of this service. The properties below read through it each time
        /// and keep no copies, so they reflect the section's values at the moment of the call.
        /// </summary>
        protected WebPortalRoleConfigurationSection Configuration { get; }

        public Uri ExternalServerUrl => Configuration.Server.ExternalUrl;

        public Uri InternalServerUrl => Configuration.Server.InternalUrl;

        public WebPortalUploadUrl UploadUrlType => Configuration.Server.UploadUrlType;

        public string SharedSecret => Configuration.Server.SharedSecret;

        public bool IsPdfReplyEnabled => Configuration.Features.IsPdfReplyEnabled;

        public bool IsLargeFileTransferEnabled => Configuration.Features.IsLargeFileTransferEnabled;

        public bool IsPasswordManagementEnabled => Configuration.Features.IsPasswordManagementEnabled;

        public TimeSpan DefaultFileLifeTime => Configuration.Features.DefaultFileLifeTime;

        public bool UseCyrenAntivirus => Configuration.Features.UseCyrenAntivirus;

        public PdfMailPasswordStrength PasswordStrength => Configuration.Features.PasswordStrength;

        public bool StoreEncryptionKeysForQuarantinedFiles => Configuration.Features.StoreEncryptionKeysForQuarantinedFiles;

        public bool AvoidAttachmentsInPdfMail => Configuration.Features.AvoidAttachmentsInPdfMail;

        public bool AreMailsWithoutInvitationEnabled => Configuration.Features.AreMailsWithoutInvitationEnabled;
    }
}
