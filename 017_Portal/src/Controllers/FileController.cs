/*
 * MVC controller for the large-file download pages. Most actions render a fixed view. GenericError
 * decodes its message from the URL. Landing reads the stored file's metadata, shows its name and
 * sends the browser on to the download route after three seconds. The file management
 * configuration is opened once per controller, or created if it does not exist, and the storage
 * and secure-data services are resolved only when Landing first uses them.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Security;

using Portal.Code;
using Portal.Models;

namespace Portal.Controllers
{
	public class FileController : Controller
	{
		[NotNull]
		private readonly Lazy<ISecureDataService> _SecureDataService;

		[NotNull]
		private readonly Lazy<IStorageService> _StorageService;

		private readonly FileManagementConfigurationSection _Configuration;

		public FileController([NotNull] IConfigurationManager configurationManager, [NotNull] Lazy<ISecureDataService> secureDataService,
			[NotNull] Lazy<IStorageService> storageService)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			_SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
			_StorageService = storageService ?? throw new ArgumentNullException(nameof(storageService));

			_Configuration = FileManagementConfigurationSection.Open(configurationManager) ?? FileManagementConfigurationSection.Create(configurationManager);
		}

		public ActionResult SecureReply()
		{
			return View();
		}

		public ActionResult FileNotFound()
		{
			return View();
		}

		public ActionResult FileQuarantined()
		{
			return View("AttachmentQuarantined");
		}

		public ActionResult NotPersonalized()
		{
			return View();
		}

		public ActionResult GenericError(string id)
		{
			// The id carries UTF-8 text encoded as a URL token, which is decoded back to bytes and
			// then to the message.
			return View("GenericError", new GenericErrorModel(Encoding.UTF8.GetString(HttpServerUtility.UrlTokenDecode(id))));
		}

		public async Task<ActionResult> Landing(string folder)
		{
			var info = await LargeFileInfoHelper.GetMetadataAsync(folder, _Configuration, _StorageService.Value, _SecureDataService.Value);
			var model = new FileDownloadLandingModel(info.FileName, folder);

			// A Refresh header of "3; url" makes the browser load the FileDownload route for the
			// same folder after three seconds.
			Response.AppendHeader("Refresh", "3; " + Url.HttpRouteUrl("FileDownload", new {folder}));

			return View(model);
		}
	}
}
