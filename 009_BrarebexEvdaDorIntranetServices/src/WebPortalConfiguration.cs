using System;

using Brarebex.EvdaDor.WebPortal;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// General settings for the web portal of the Management Service
    /// </summary>
    [Serializable]
    public class WebPortalConfiguration
    {
        /// <summary>
        /// Gets or sets the url for internal use
        /// </summary>
        public Uri InternalUrl { get; set; }

        /// <summary>
        /// Gets or sets the url for external use
        /// </summary>
        public Uri ExternalUrl { get; set; }

        /// <summary>
        /// Gets or sets the url which will be visible in upload mails
        /// </summary>
        public WebPortalUploadUrl UploadUrlType { get; set; }

        /// <summary>
        /// Gets or sets if the reply on encrypted mails with pdf container is enabled or not
        /// </summary>
        public bool IsPdfReplyEnabled { get; set; }

        /// <summary>
        /// Gets or sets if the large file transfer is enabled or not
        /// </summary>
        public bool IsLargeFileTransferEnabled { get; set; }

        /// <summary>
        /// Gets or sets if the password management for encrypted mails is enabled or not
        /// </summary>
        public bool IsPasswordManagementEnabled { get; set; }

        /// <summary>
        /// Gets or sets the default file lifetime for uploads
        /// </summary>
        public TimeSpan DefaultFileLifetime { get; set; }

        /// <summary>
        /// Gets or sets the secret between the gateway role and the Management Service
        /// </summary>
        public string SharedSecret { get; set; }

        /// <summary>
        /// Gets or sets the use of virus scan
        /// </summary>
        public bool UseCyrenAntivirus { get; set; }

        /// <summary>
        /// Gets or sets the length policy for web portal password
        /// </summary>
        public PdfMailPasswordStrength PasswordStrength { get; set; }

        /// <summary>
        /// Gets or sets the store encryption key for quarantined files
        /// </summary>
        public bool StoreEncryptionKeyForQuarantinedFiles { get; set; }

        /// <summary>
        /// Gets or sets the option to encrypt large attachments as well
        /// </summary>
        public bool AvoidAttachmentsInPdfMail { get; set; }

        /// <summary>
        /// Gets or sets if the secure email quarantine allows the external sender to initiate the quarantine process without having a link in an mail sent from the company
        /// </summary>
        public bool AreMailsWithoutInvitationEnabled { get; set; }
    }
}
