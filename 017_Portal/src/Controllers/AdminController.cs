using System;
using System.Security;
using System.Web.Mvc;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Licensing;
using Portal.Code;
using Portal.Models;

namespace Portal.Controllers
{
	[Authorize(Roles = "Administrator")]
	public class AdminController : PortalController
	{
		private readonly Lazy<CyrenConfigurationService> _CyrenConfigurationService;
		private readonly ILicenseService _LicenseService;

		public AdminController(Lazy<CyrenConfigurationService> cyrenConfigurationService, ILicenseService licenseService)
		{
			_CyrenConfigurationService = cyrenConfigurationService;
			_LicenseService = licenseService;
		}

		[HttpGet]
		public ActionResult ConfigureCyren()
		{
            // The licence counts as present only while its expiry is later than the local time
            // now.
            return View(new CyrenConfigurationModel { IsLicencePresent = _LicenseService.CyrenServicesExpireOn > DateTime.Now });
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
        [ValidateInput(false)]
		public ActionResult ConfigureCyren(CyrenConfigurationModel model)
		{
			if (!ModelState.IsValid)
			{
				return View(model);
			}

			try
			{
				// NewCredentials applies the given account only to outbound network access. The
				// local identity stays the same.
				using (new InfiniTec.Security.ImpersonationScope(model.Username, GetPassword(model.Password), InfiniTec.Security.LogonType.NewCredentials, true))
				{
					_CyrenConfigurationService.Value.Configure();
				}
			}
			catch (InfiniTec.Security.InvalidCredentialException)
			{
				// A new model is returned, so the username and password that were entered are not
				// shown again.
				return View(new CyrenConfigurationModel { Status = CyrenConfigurationStatus.InvalidCredentials }) ;
			}

			return View(new CyrenConfigurationModel { Status = CyrenConfigurationStatus.Success });
        }

		/// <summary>
		/// A null password throws. The result is read-only, so callers cannot change it afterwards.
		/// </summary>
		private static SecureString GetPassword(string password)
		{
			var secureString = new SecureString();

			foreach (var c in password)
			{
				secureString.AppendChar(c);
			}

			secureString.MakeReadOnly();

			return secureString;
		}
	}
}
