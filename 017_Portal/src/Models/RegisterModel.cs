/*
 * Holds the registration form model and the custom password check it uses. Password must be
 * present, at most 100 characters, and accepted by PasswordValidator.IsValid, which asks the
 * configured PasswordStrength whether the value is sufficient. ConfirmPassword must be present and
 * equal to Password. The using alias pins Compare to the DataAnnotations attribute, because
 * System.Web.Mvc also defines a CompareAttribute.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using CompareAttribute = System.ComponentModel.DataAnnotations.CompareAttribute;

using JetBrains.Annotations;

using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.WebPortal;

namespace Portal.Models
{
    using Portal.Properties;

    [UsedImplicitly]
    public sealed class RegisterModel : ModelWithPasswordStrength
    {
        [Display(ResourceType = typeof(Resources), Name = nameof(Resources.RegisterModel_Model_EmailAddress))]
        [Required(ErrorMessageResourceName = nameof(Resources.RequiredAttribute_ValidationError), ErrorMessageResourceType = typeof(Resources))]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        public string SecuredEmailAddress { get; set; }

        /// <summary>
        /// StringLength sets only a maximum of 100 with no minimum, so any lower bound comes from
        /// the strength check.
        /// </summary>
        [Display(ResourceType = typeof(Resources), Name = nameof(Resources.RegisterModel_Password))]
        [CustomValidation(typeof(PasswordValidator), nameof(PasswordValidator.IsValid), ErrorMessageResourceName = nameof(Resources.RegisterModel_Password_RequirementsNotMet), ErrorMessageResourceType = typeof(Resources))]
        [StringLength(100, ErrorMessageResourceName = nameof(Resources.RegisterModel_PasswordLength), ErrorMessageResourceType = typeof(Resources))]
        [Required(ErrorMessageResourceName = nameof(Resources.RequiredAttribute_ValidationError), ErrorMessageResourceType = typeof(Resources))]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Compare(nameof(Password), ErrorMessageResourceName = nameof(Resources.RegisterModel_ConfirmPassword_NotEqual), ErrorMessageResourceType = typeof(Resources))]
        [Display(ResourceType = typeof(Resources), Name = nameof(Resources.RegisterModel_ConfirmPassword))]
        [Required(ErrorMessageResourceName = nameof(Resources.RequiredAttribute_ValidationError), ErrorMessageResourceType = typeof(Resources))]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// The invitation type, expiration, reset flag and return URL carry no validation
        /// attributes and are bound as they are.
        /// </summary>
        public InvitationType InvitationType { get; set; }
        public DateTime? Expiration { get; set; }
        public bool IsPasswordResetPending { get; set; }
        public string ReturnUrl { get; set; }
    }

    [UsedImplicitly]
    public static class PasswordValidator
    {
        [UsedImplicitly]
        public static ValidationResult IsValid(object input)
        {
            // The configuration service is resolved on each call, and the cast means a non-string
            // input throws instead of failing validation.
            if (DependencyResolver.Current
                                  .GetService<IBasicWebPortalConfigurationService>()
                                  .PasswordStrength
                                  .IsPassswordSufficient((string)input))
            {
                return ValidationResult.Success;
            }

            // Builds the failure from the same resource text the attribute names as its error
            // message.
            return new ValidationResult(Resources.RegisterModel_Password_RequirementsNotMet);
        }
    }
}
