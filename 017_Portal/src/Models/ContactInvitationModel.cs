/*
 * Holds a required mail address for inviting a contact, plus HasInvitationBeenSent and
 * InvitationLink values that carry no validation.
 */
using System.ComponentModel.DataAnnotations;

using JetBrains.Annotations;

namespace Portal.Models
{
    [UsedImplicitly]
    public sealed class ContactInvitationModel
    {
        [Display(Name = "Mail address")]
        [DataType(DataType.EmailAddress)]
        [Required(ErrorMessage = "A mail address is required.")]
        public string MailAddress { get; set; }

        public bool HasInvitationBeenSent { get; set; }

        public string InvitationLink { get; set; }
    }
}
