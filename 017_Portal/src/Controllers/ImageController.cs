/*
 * Returns the theme logo stored under App_Data as a PNG file response.
 */
using System.Web.Hosting;
using System.Web.Mvc;

namespace Portal.Controllers
{
	public class ImageController : Controller
	{
		public ActionResult Logo()
		{
			return File(HostingEnvironment.MapPath("~/App_Data/Theme/Logo.png"), "image/png");
		}
	}
}
