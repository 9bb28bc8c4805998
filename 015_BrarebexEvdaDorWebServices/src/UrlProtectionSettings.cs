using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The url protection for the mails of a partner. A <see langword="null" /> value takes the default.
    /// </summary>
    [Serializable]
    public class UrlProtectionSettings
    {
        /// <summary>
        /// Gets or sets the protection of the urls in mails that were signed by a trusted sender.
        /// </summary>
        public UrlProtectionType? TrustedEmails { get; set; }

        /// <summary>
        /// Gets or sets the protection of the urls in all other mails.
        /// </summary>
        public UrlProtectionType? UntrustedEmails { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether visits of the urls are recorded.
        /// </summary>
        public bool? LinkTracking { get; set; }

        public bool? RewriteUrlsInAttachmentsTrustedMails { get; set; }

        public bool? RewriteUrlsInAttachmentsUntrustedMails { get; set; }

        public bool? RewriteHostnamesTrustedMails { get; set; }

        public bool? RewriteHostnamesUntrustedMails { get; set; }
    }
}
