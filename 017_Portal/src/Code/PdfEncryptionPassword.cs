/*
 * Entity mapped to the EncryptionPassword table in the SymmetricEncryption schema and keyed by
 * mail address. It holds a hashed password with its salt and optional iteration count, plus
 * enabled and reset-pending flags and UTC timestamps.
 */
using System;

using JetBrains.Annotations;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Portal.Code
{
    [Table("EncryptionPassword", Schema = "SymmetricEncryption")]
    [UsedImplicitly]
    public class PdfEncryptionPassword
    {
        [Key]
        public virtual string MailAddress
        {
            get; set;
        }

        public virtual byte[] HashedPassword
        {
            get; set;
        }

        public virtual byte[] Salt
        {
            get; set;
        }

        /// <summary>
        /// Nullable, so rows without a stored iteration count still load.
        /// </summary>
        public virtual int? IterationCount
        {
            get; set;
        }

        public virtual bool IsEnabled
        {
            get; set;
        }

        public virtual DateTime CreatedUtc
        {
            get; set;
        }

        public virtual DateTime LastModifiedUtc
        {
            get; set;
        }

        public virtual bool IsPasswordResetPending { get; set; }
    }
}
