/*
 * Carries the sender and recipient of a new mail as plain strings. Both are required and must pass
 * the EmailAddress attribute's format check, with labels and messages from Properties.Resources.
 */
using System.ComponentModel.DataAnnotations;

namespace Portal.Models
{
    /// <summary>
    /// SecureCookie has no validation attributes, so any bound value is accepted as it is, while
    /// the two addresses reuse the same required and invalid-address messages.
    /// </summary>
    public class NewMailModel
    {
        /// <summary>
        /// Gets or sets the sender of the mail.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        [Display(Name = nameof(Properties.Resources.NewMailModel_Sender), ResourceType = typeof(Properties.Resources))]
        [EmailAddress(ErrorMessageResourceName = nameof(Properties.Resources.NewMailModel_InvalidMailAddress), ErrorMessageResourceType = typeof(Properties.Resources))]
        [Required(ErrorMessageResourceName = nameof(Properties.Resources.NewMailModel_RequiredMailAddress), ErrorMessageResourceType = typeof(Properties.Resources))]
        public string Sender { get; set; }

        /// <summary>
        /// Gets or sets the recipient address.
        /// </summary>
        /// <value>
        /// The recipient address.
        /// </value>
        [Display(Name = nameof(Properties.Resources.NewMailModel_Recipient), ResourceType = typeof(Properties.Resources))]
        [EmailAddress(ErrorMessageResourceName = nameof(Properties.Resources.NewMailModel_InvalidMailAddress), ErrorMessageResourceType = typeof(Properties.Resources))]
        [Required(ErrorMessageResourceName = nameof(Properties.Resources.NewMailModel_RequiredMailAddress), ErrorMessageResourceType = typeof(Properties.Resources))]
        public string Recipient { get; set; }

        /// <summary>
        /// Holds the secure cookie.
        /// </summary>
        /// <value>
        /// The secure cookie.
        /// </value>
        public string SecureCookie { get; set; }
    }
}
