using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Represents an entry in the list of files that have to be scanned for viruses.
    /// </summary>
    [Table("AVScanSchedule", Schema = "LargeFile")]
    public class AVScanSchedule
    {
        /// <summary>
        /// Contains the unique identifier for this file.
        /// </summary>
        [Key]
        public virtual Int32 Id { get; set; }
        /// <summary>
        /// Contains the globally unique folder name.
        /// </summary>
        [StringLength(8, MinimumLength = 8)]
        public virtual String FolderId { get; set; }
        /// <summary>
        /// Contains the timestamp of the file creation.
        /// </summary>
        public virtual DateTime Created { get; set; }
        /// <summary>
        /// Contains the timestamp when the file should have been scanned for viruses.
        /// </summary>
        public virtual DateTime? ScheduledScan { get; set; }
        /// <summary>
        /// Contains the decryption key for the file.
        /// </summary>
        public virtual Byte[] EncryptionKey { get; set; }
        /// <summary>
        /// True, if the scan result should release the file from quarantine. False, if the file should not be release but
        /// be deleted.
        /// </summary>
        public virtual Boolean ReleaseFromQuarantine { get; set; }
        /// <summary>
        /// True, if this scan schedule origins from a manually scan request, false if it had been scheduled by the portal
        /// itself.
        /// </summary>
        public virtual bool IsManuallyScheduled { get; set; }
    }
}
