using System.Configuration;
using JetBrains.Annotations;

namespace Portal.Code.Configuration
{
    /// <summary>
    /// The defaults are Razor file names. Changing one here changes which template is used wherever
    /// the config omits the attribute.
    /// </summary>
    [UsedImplicitly]
    public class MailTemplateConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the mail template for the invitation.
        /// </summary>
        [ConfigurationProperty("invitationMail", DefaultValue = "InvitationTemplate.cshtml")]
        public string InvitationMail
        {
            // Returns the configured file name, or InvitationTemplate.cshtml if none is set.
            get => (string)this["invitationMail"];
            set => this["invitationMail"] = value;
        }

        /// <summary>
        /// Gets or sets the mail template for registration completed.
        /// </summary>
        [ConfigurationProperty("partnerRegistrationCompletedMail", DefaultValue = "PartnerRegistrationCompletedTemplate.cshtml")]
        public string PartnerRegistrationCompletedMail
        {
            get => (string)this["partnerRegistrationCompletedMail"];
            set => this["partnerRegistrationCompletedMail"] = value;
        }
    }
}
