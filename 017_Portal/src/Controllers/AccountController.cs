/*
 * Handles portal sign-in and sign-out, registration from invitation links, administrator-generated
 * password-reset links, self-service reset requests and password changes. Registration tokens are
 * decoded by IPasswordRequestService into a RegistrationInfo, and the POST decodes its own copy
 * again from the hidden SecuredEmailAddress rather than trusting the posted Email. The
 * InvitationType then decides whether the password goes to TryRegisterUser or TryResetPassword.
 * Signed-in state is a session-only forms authentication cookie holding the mail address, and
 * every redirect to a posted ReturnUrl first passes IsValidReturnUrl.
 */
using System;
using System.Security;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using InfiniTec.Web.Routing;
using JetBrains.Annotations;
using Brarebex;
using Brarebex.Common;
using Brarebex.Net;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using Portal.Code;
using Portal.Models;

namespace Portal.Controllers
{
	public class AccountController : PortalController
	{
		private readonly IPasswordRequestService _PasswordRequestService;
		/// <summary>
		/// The Lazy wrappers mean each service is only created when an action first reads its
		/// Value.
		/// </summary>
		private readonly Lazy<IReplicationService> _ReplicationService;
		private readonly Lazy<ISecureDataService> _SecureDataService;
		private readonly Lazy<IBasicWebPortalConfigurationService> _WebPortalConfigurationService;

		public AccountController([NotNull] IPasswordRequestService passwordRequestService, [NotNull] Lazy<IBasicWebPortalConfigurationService> webPortalConfigurationService, Lazy<IReplicationService> replicationService, Lazy<ISecureDataService> secureDataService)
		{
		    if (passwordRequestService == null)
		    {
		        throw new ArgumentNullException(nameof(passwordRequestService));
		    }

            if (webPortalConfigurationService == null)
            {
                throw new ArgumentNullException(nameof(webPortalConfigurationService));
            }

		    _PasswordRequestService = passwordRequestService;
			_WebPortalConfigurationService = webPortalConfigurationService;
			_ReplicationService = replicationService;
			_SecureDataService = secureDataService;
		}

		/// <summary>
		/// When id is present it is the URL-token form of an encrypted file id, so the form is
		/// prefilled with that file's recipient and the address field is locked.
		/// </summary>
		public ActionResult LogOn(string id = null)
		{
			if (id != null)
			{
                var encryptedFileId = new EncryptedFileId(HttpServerUtility.UrlTokenDecode(id), _SecureDataService.Value);

				return View(new LogOnModel
				{
                    MailAddress = encryptedFileId.Recipient,
                    IsMailAddressReadOnly = true,
                    ReturnUrl = Url.HttpRouteUrl("FileDownloadLandingPage", new { folder = id })
				});
			}

            return View();
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		[ValidateInput(false)]
		public ActionResult LogOn(LogOnModel model)
		{
			if (ModelState.IsValid)
			{
				if (Membership.ValidateUser(model.MailAddress, model.Password))
				{
					// Passing false makes the cookie session-only, so closing the browser ends the
					// sign-in.
					FormsAuthentication.SetAuthCookie(model.MailAddress, false);
					if (IsValidReturnUrl(model.ReturnUrl))
					{
						return Redirect(model.ReturnUrl);
					}
					return RedirectToAction("Index", "Home");
				}

				// The empty key attaches the error to the whole model, and the same message covers
				// an unknown address and a wrong password.
				ModelState.AddModelError("", Properties.Resources.AccountController_LogOn_InvalidUsernameOrPassword);
			}

			return View(model);
		}

		private bool IsValidReturnUrl(string returnUrl)
		{
			// Accepts only local absolute paths: "/Files/7" passes, while "/" fails the length
			// check. "//host" and "/\host" are refused because browsers can read them as addresses
			// on another host. A null or empty value already fails IsLocalUrl, so Length is never
			// read.
			return Url.IsLocalUrl(returnUrl) && returnUrl.Length > 1 && returnUrl.StartsWith("/") && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\");
		}

		public ActionResult LogOff()
		{
			FormsAuthentication.SignOut();
			return RedirectToAction("Index", "Home");
		}

	    [HttpGet]
		public ActionResult Register(string id, string folder = null)
		{
			if (_PasswordRequestService.TryExtractRegistrationInfo(id, out var registrationInfo))
			{
			    // An existing account (address compared case-insensitively) makes a
			    // registration-type link spent. Reset links skip this check because their account
			    // is expected to exist.
			    if (MembershipHelper.Exists(registrationInfo.MailAddress.Address, StringComparison.OrdinalIgnoreCase) && (registrationInfo.InvitationType == InvitationType.UserRegistered || registrationInfo.InvitationType == InvitationType.Auto))
			    {
			        return View("ExpiredInvitationLink");
			    }

				var model = new RegisterModel
				            {
                                SecuredEmailAddress = id
                            };
                UpdateRegisterModel(model, registrationInfo);

				if (folder != null)
				{
					model.ReturnUrl = Url.HttpRouteUrl("FileDownloadLandingPage", new { folder });
				}
				return View(model);
			}

			return View("InvalidInvitationLink");
		}

		private void UpdateRegisterModel(RegisterModel model, RegistrationInfo registrationInfo)
		{
			UpdateModel(model);
			model.Email = registrationInfo.MailAddress.Address;
			model.InvitationType = registrationInfo.InvitationType;
			model.Expiration = registrationInfo.Expires;
			// The pending-reset lookup only runs for reset links; for other invitation types the
			// && short-circuits and the flag stays false.
			model.IsPasswordResetPending = registrationInfo.InvitationType == InvitationType.AdministratorGeneratedPasswordReset && _PasswordRequestService.IsPasswordResetPending(registrationInfo.MailAddress);
		}

		/// <summary>
		/// This private overload is chosen over the base Controller.UpdateModel because C# prefers
		/// applicable methods declared in the most derived type; it does no model binding.
		/// </summary>
		private void UpdateModel(ModelWithPasswordStrength model)
		{
			model.PasswordStrength = _WebPortalConfigurationService.Value.PasswordStrength;
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult Register(RegisterModel model)
		{
            // If the hidden token no longer decodes, it was altered, and nothing else in the
            // request is acted on.
            if (!_PasswordRequestService.TryExtractRegistrationInfo(model.SecuredEmailAddress, out var registrationInfo))
			{
				ModelState.AddModelError("", Properties.Resources.AccountController_Register_TamperedMailAddress);
				return View(model);
			}

            // The model is refilled before the validity check so a redisplayed form still shows
            // the address, expiry and strength rules.
            UpdateRegisterModel(model, registrationInfo);

			if (!ModelState.IsValid)
			{
				return View(model);
			}

			// A reset link with no expiry becomes DateTime.MinValue through GetValueOrDefault, so
			// it is always treated as expired.
			if (registrationInfo.InvitationType == InvitationType.AdministratorGeneratedPasswordReset && registrationInfo.Expires.GetValueOrDefault() < Time.Now())
			{
				ModelState.AddModelError("", Properties.Resources.AccountController_Register_ResetLinkExpired);
				return View(model);
			}

			if (registrationInfo.InvitationType == InvitationType.AdministratorGeneratedPasswordReset && !_PasswordRequestService.IsPasswordResetPending(registrationInfo.MailAddress))
			{
				ModelState.AddModelError("", string.Format(Properties.Resources.AccountController_Register_NoResetProcessRunning, registrationInfo.MailAddress));
				return View(model);
			}

            // Only UserRegistered links are sent to the expired view here; Auto links for an
            // existing address go on to TryRegisterUser.
            if (MembershipHelper.Exists(registrationInfo.MailAddress.Address, StringComparison.OrdinalIgnoreCase) && registrationInfo.InvitationType == InvitationType.UserRegistered)
            {
                return View("ExpiredInvitationLink");
            }

            bool registrationResult;

		    switch (registrationInfo.InvitationType)
		    {
                case InvitationType.UserRegistered:
                case InvitationType.Auto:
                    registrationResult = _PasswordRequestService.TryRegisterUser(registrationInfo.MailAddress, model.Password);
                    break;
                case InvitationType.AdministratorGeneratedPasswordReset:
                    registrationResult = _PasswordRequestService.TryResetPassword(registrationInfo.MailAddress, model.Password);
                    break;
                default:
                    throw new InvalidOperationException($"The invitation type {registrationInfo.InvitationType} is invalid.");
            }

			if (registrationResult)
			{
				// The user is signed in under the address taken from the token, which is the name
				// ChangePassword later parses.
				FormsAuthentication.SetAuthCookie(registrationInfo.MailAddress.Address, false);
				if (IsValidReturnUrl(model.ReturnUrl))
				{
					return Redirect(model.ReturnUrl);
				}

			    switch (registrationInfo.InvitationType)
			    {
                    case InvitationType.UserRegistered:
                    case InvitationType.Auto:
				        return View("RegistrationCompleted");
                    case InvitationType.AdministratorGeneratedPasswordReset:
                        return View("ChangePasswordSuccess");
                    default:
                        throw new InvalidOperationException($"The invitation type {registrationInfo.InvitationType} is invalid.");
                }
			}

            switch (registrationInfo.InvitationType)
            {
                case InvitationType.UserRegistered:
                case InvitationType.Auto:
                    ModelState.AddModelError("", Properties.Resources.AccountController_Register_AccountCreationFailed);
                    break;
                case InvitationType.AdministratorGeneratedPasswordReset:
                    ModelState.AddModelError("", Properties.Resources.AccountController_ResetPassword_ProcessFailed);
                    break;
                default:
                    throw new InvalidOperationException($"The invitation type {registrationInfo.InvitationType} is invalid.");
            }

            UpdateModel(model);
            return View(model);
		}

        [HttpGet]
        public ActionResult ResetPassword()
        {
            return View(new ResetPasswordModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ResetPassword(ResetPasswordModel model)
        {
            if (!TryValidateModel(model))
            {
                return View(model);
            }

            if (_PasswordRequestService.TryInitiatePasswordReset(EmailAddress.Parse(model.MailAddress)))
            {
                _ReplicationService.Value.Replicate(new RequestPasswordResetArtifact(EmailAddress.Parse(model.MailAddress)));
            }

            // The flag is set whether or not the reset was initiated, so the page looks the same
            // for known and unknown addresses.
            model.HasRequestBeenProcessed = true;
            return View(model);
        }

        [Authorize]
		public ActionResult ChangePassword()
		{
		    var model = new ChangePasswordModel();
		    UpdateModel(model);

			return View(model);
		}

        [Authorize]
		[HttpPost]
		public ActionResult ChangePassword(ChangePasswordModel model)
		{
			if (ModelState.IsValid)
			{
                bool changePasswordSucceeded;

                try
				{
					// The identity name is the mail address stored by SetAuthCookie during log-on
					// or registration.
					changePasswordSucceeded = _PasswordRequestService.TryChangePassword(EmailAddress.Parse(User.Identity.Name), model.OldPassword, model.NewPassword);
				}
				catch (Exception)
				{
					// Any exception from the service counts as failure and produces the same
					// current-password message as a rejected password.
					changePasswordSucceeded = false;
				}

				if (changePasswordSucceeded)
				{
					return RedirectToAction("ChangePasswordSuccess");
				}

				ModelState.AddModelError("", Properties.Resources.AccountController_ChangePassword_CurrentPasswordInvalid);
			}

		    UpdateModel(model);
            return View(model);
		}

		public ActionResult ChangePasswordSuccess()
		{
			return View();
		}
	}
}
