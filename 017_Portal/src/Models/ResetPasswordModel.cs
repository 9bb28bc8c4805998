/*
 * Carries the mail address for a password reset request and a flag recording whether that request
 * was processed.
 */
using System.ComponentModel.DataAnnotations;

namespace Portal.Models
{
    public sealed class ResetPasswordModel
    {
        [Display(Name = nameof(Resources.Account.LogOn.LogOnModel_MailAddress_Display), ResourceType = typeof(Resources.Account.LogOn))]
        [RegularExpression(@".+@.+\..+", ErrorMessageResourceType = typeof(Resources.Account.LogOn), ErrorMessageResourceName = nameof(Resources.Account.LogOn.LogOnModel_MailAddress_InvalidMailAddress))]
        [Required(ErrorMessageResourceType = typeof(Resources.Account.LogOn), ErrorMessageResourceName = nameof(Resources.Account.LogOn.LogOnModel_MailAddress_Required))]
        [DataType(DataType.EmailAddress)]
        public string MailAddress { get; set; }

        public bool HasRequestBeenProcessed { get; set; }
    }
}
