/*
 * Entity for the UserMapping table in the SymmetricEncryption schema. It links a partner address
 * to an internal address and records when it was created and when an invitation was last sent.
 */
using System;

using JetBrains.Annotations;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Portal.Code
{
    [UsedImplicitly]
    [Table("UserMapping", Schema = "SymmetricEncryption")]
    public sealed class UserMapping
    {
        /// <summary>
        /// The database generates the key on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public Guid Id
        {
            get; set;
        }

        public string PartnerAddress
        {
            get; set;
        }

        public string InternalAddress
        {
            get; set;
        }

        public DateTime CreatedUtc
        {
            get; set;
        }

        public DateTime? InvitationLastSentOnUtc { get; set; }
    }
}
