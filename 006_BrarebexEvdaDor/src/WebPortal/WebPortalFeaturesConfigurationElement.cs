using System;
using System.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The features of the web portal.
    /// </summary>
    public sealed class WebPortalFeaturesConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets a value indicating whether recipients may reply to encrypted PDF mails through the web portal.
        /// </summary>
        [ConfigurationProperty("isPdfReplyEnabled", DefaultValue = false)]
        public bool IsPdfReplyEnabled
        {
            get { return (bool)this["isPdfReplyEnabled"]; }
            set { this["isPdfReplyEnabled"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether large files are transferred through the web portal.
        /// </summary>
        [ConfigurationProperty("isLargeFileTransferEnabled", DefaultValue = false)]
        public bool IsLargeFileTransferEnabled
        {
            get { return (bool)this["isLargeFileTransferEnabled"]; }
            set { this["isLargeFileTransferEnabled"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether recipients manage the passwords of their encrypted mails in the web portal.
        /// </summary>
        [ConfigurationProperty("isPasswordManagementEnabled", DefaultValue = false)]
        public bool IsPasswordManagementEnabled
        {
            get { return (bool)this["isPasswordManagementEnabled"]; }
            set { this["isPasswordManagementEnabled"] = value; }
        }

        /// <summary>
        /// Gets or sets how long an uploaded file is kept unless its upload says otherwise.
        /// </summary>
        [ConfigurationProperty("defaultFileLifeTime", DefaultValue = "14.00:00:00")]
        [TimeSpanValidator(MinValueString = "00:00:00")]
        public TimeSpan DefaultFileLifeTime
        {
            get { return (TimeSpan)this["defaultFileLifeTime"]; }
            set { this["defaultFileLifeTime"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether uploaded files are scanned with the Cyren antivirus engine.
        /// </summary>
        [ConfigurationProperty("useCyrenAntivirus", DefaultValue = false)]
        public bool UseCyrenAntivirus
        {
            get { return (bool)this["useCyrenAntivirus"]; }
            set { this["useCyrenAntivirus"] = value; }
        }

        /// <summary>
        /// Gets or sets the strength the passwords of PDF mails must have.
        /// </summary>
        [ConfigurationProperty("passwordStrength", DefaultValue = PdfMailPasswordStrength.Medium)]
        public PdfMailPasswordStrength PasswordStrength
        {
            get { return (PdfMailPasswordStrength)this["passwordStrength"]; }
            set { this["passwordStrength"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the keys of quarantined files are kept, so that the files can be released later.
        /// </summary>
        [ConfigurationProperty("storeEncryptionKeysForQuarantinedFiles", DefaultValue = false)]
        public bool StoreEncryptionKeysForQuarantinedFiles
        {
            get { return (bool)this["storeEncryptionKeysForQuarantinedFiles"]; }
            set { this["storeEncryptionKeysForQuarantinedFiles"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether attachments are uploaded to the web portal instead of being put into PDF mails.
        /// </summary>
        [ConfigurationProperty("avoidAttachmentsInPdfMail", DefaultValue = false)]
        public bool AvoidAttachmentsInPdfMail
        {
            get { return (bool)this["avoidAttachmentsInPdfMail"]; }
            set { this["avoidAttachmentsInPdfMail"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether external senders may start the secure mail quarantine without an invitation mail.
        /// </summary>
        [ConfigurationProperty("areMailsWithoutInvitationEnabled", DefaultValue = false)]
        public bool AreMailsWithoutInvitationEnabled
        {
            get { return (bool)this["areMailsWithoutInvitationEnabled"]; }
            set { this["areMailsWithoutInvitationEnabled"] = value; }
        }
    }
}
