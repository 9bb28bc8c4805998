/*
 * Describes one sent large file: its size, recipients, download link, sender, quarantine state and
 * malware scan outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
    using Brarebex.EvdaDor.WebServices;

    public class LargeFileEntry
    {
        public string Id { get; set; }

        /// <summary>
        /// MaxLength is a data annotation, so the 64-character limit on Name applies only where
        /// annotation validation or a mapping reads it.
        /// </summary>
        [MaxLength(64)] public string Name { get; set; }

        public long FileSize { get; set; }

        public IList<string> Recipients { get; set; }

        public DateTime SentOn { get; set; }

        public int NumberOfRecipientsWhoDownloaded { get; set; }

        public bool IsQuarantined { get; set; }

        public string ContentType { get; set; }

        public EmailAddress Sender { get; set; }

        public Uri DownloadUrl { get; set; }

        /// <summary>
        /// AutoApprovalDate and LastMalwareScan are nullable, so a missing date can be told apart
        /// from a real one.
        /// </summary>
        public DateTime? AutoApprovalDate { get; set; }

        public DateTime? LastMalwareScan { get; set; }

        public MalwareScanFailure MalwareScanFailure { get; set; }

        /// <summary>
        /// The failure message is limited to 512 characters in the same annotation-driven way.
        /// </summary>
        [MaxLength(512)]
        public string MalwareScanFailureMessage { get; set; }
    }
}
