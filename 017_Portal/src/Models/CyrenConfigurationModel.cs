/*
 * Carries a configuration credentials form in which Username and Password are required, with
 * labels and messages from ConfigureCyren, while IsLicencePresent and Status carry no validation.
 */
using System.ComponentModel.DataAnnotations;

using Resources.Admin;

namespace Portal.Models
{
    public class CyrenConfigurationModel
    {
        public bool IsLicencePresent { get; set; }

        [Display(Name = nameof(ConfigureCyren.CyrenConfigurationModel_Username), ResourceType = typeof(ConfigureCyren))]
        [Required(ErrorMessageResourceName = nameof(ConfigureCyren.CyrenConfigurationModel_Username_Required), ErrorMessageResourceType = typeof(ConfigureCyren))]
        public string Username { get; set; }

        /// <summary>
        /// DataType.Password only marks the field for password rendering and adds no validation of
        /// its own.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = nameof(ConfigureCyren.CyrenConfigurationModel_Password), ResourceType = typeof(ConfigureCyren))]
        [Required(ErrorMessageResourceName = nameof(ConfigureCyren.CyrenConfigurationModel_Password_Required), ErrorMessageResourceType = typeof(ConfigureCyren))]
        public string Password { get; set; }

        public CyrenConfigurationStatus Status { get; set; }
    }
}
