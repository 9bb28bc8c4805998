/*
 * Carries the fields of a password change form, checked by data annotations whose labels and
 * messages come from resource classes. It inherits a PasswordStrength value from
 * ModelWithPasswordStrength alongside the three password fields.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;
using Resources.Account;

namespace Portal.Models
{
    [UsedImplicitly]
    public sealed class ChangePasswordModel : ModelWithPasswordStrength
    {
        /// <summary>
        /// The current password is only required; no length or strength rule applies to it here.
        /// </summary>
        [Display(Name = nameof(ChangePassword.ChangePasswordModel_Display_CurrentPassword), ResourceType = typeof(Resources.Account.ChangePassword))]
        [Required(ErrorMessageResourceName = nameof(Properties.Resources.RequiredAttribute_ValidationError), ErrorMessageResourceType = typeof(Properties.Resources))]
        public string OldPassword { get; set; }

        /// <summary>
        /// NewPassword must be 6 to 100 characters, so a 5-character value fails StringLength with
        /// the resource message, while an empty one fails Required.
        /// </summary>
        [Display(ResourceType = typeof(Resources.Account.ChangePassword), Name = nameof(Resources.Account.ChangePassword.ChangePasswordModel_NewPassword_Display))]
        [StringLength(100, ErrorMessageResourceName = nameof(Resources.Account.ChangePassword.ChangePasswordModel_NewPassword_ErrorMessage), ErrorMessageResourceType = typeof(Resources.Account.ChangePassword), MinimumLength = 6)]
        [Required(ErrorMessageResourceName = nameof(Properties.Resources.RequiredAttribute_ValidationError), ErrorMessageResourceType = typeof(Properties.Resources))]
        [DataType(DataType.Password)]
        public string NewPassword { get; set; }

        /// <summary>
        /// Compare checks equality with NewPassword; with no Required attribute, an empty
        /// confirmation fails only through this comparison whenever NewPassword is set.
        /// </summary>
        [Compare(nameof(NewPassword), ErrorMessageResourceName = nameof(Resources.Account.ChangePassword.ChangePasswordModel_ConfirmPassword_PasswordMismatch), ErrorMessageResourceType = typeof(Resources.Account.ChangePassword))]
        [Display(ResourceType = typeof(Resources.Account.ChangePassword), Name = nameof(Resources.Account.ChangePassword.ChangePasswordModel_ConfirmPassword_Display))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }
    }
}
