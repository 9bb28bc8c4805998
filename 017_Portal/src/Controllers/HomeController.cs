/*
 * Home page restricted to the User role. It renders the index view for a signed-in user and
 * otherwise redirects to the LogOn action.
 */
using System.Web.Mvc;

namespace Portal.Controllers
{
	[Authorize(Roles = "User")]
	public class HomeController : PortalController
	{
		public ActionResult Index()
		{
			if (User.Identity.IsAuthenticated)
			{
				return View();
			}

			return RedirectToAction("LogOn", "Account");
		}
	}
}
