/*
 * View model for the log-on form. Its attributes supply required-field and format checks with
 * messages from the Account LogOn resources. The two trailing properties carry state set by the
 * controller's prefilled download-link flow.
 */
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace Portal.Models
{
    [UsedImplicitly]
	public sealed class LogOnModel
	{
		[Required(ErrorMessageResourceType = typeof (Resources.Account.LogOn), ErrorMessageResourceName = "LogOnModel_MailAddress_Required")]
		[DataType(DataType.EmailAddress)]
		[Display(ResourceType = typeof (Resources.Account.LogOn), Name = "LogOnModel_MailAddress_Display")]
		[RegularExpression(".+@.+\\..+", ErrorMessageResourceType = typeof (Resources.Account.LogOn), ErrorMessageResourceName = "LogOnModel_MailAddress_InvalidMailAddress")]
		public string MailAddress { get; set; }

		[Required(ErrorMessageResourceType = typeof (Resources.Account.LogOn), ErrorMessageResourceName = "LogOnModel_Password_RequiredField")]
		[DataType(DataType.Password)]
		[Display(ResourceType = typeof (Resources.Account.LogOn), Name = "LogOnModel_Password_Display")]
		public string Password { get; set; }
		/// <summary>
		/// Round-trips through the form and is only followed after the controller's local-path
		/// check.
		/// </summary>
		public string ReturnUrl { get; set; }

		/// <summary>
		/// if true, the mail address can't be changed because it is part of the link
		/// </summary>
		public bool? IsMailAddressReadOnly { get; set; }
	}
}
