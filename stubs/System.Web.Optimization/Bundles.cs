// Replacement for System.Web.Optimization: BundleTable, Bundle, the transform hook, Styles.Render
// and the module that serves a bundle at its virtual path. Files are joined in the order
// included; nothing is minified.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Hosting;

namespace System.Web.Optimization
{
	/// <summary>
	/// The text of a bundle and the content type it is served with.
	/// </summary>
	public class BundleResponse
	{
		public string Content { get; set; }

		public string ContentType { get; set; }
	}

	/// <summary>
	/// Changes a bundle's response before it is served (e.g. compiles or sets the content type).
	/// </summary>
	public interface IBundleTransform
	{
		void Process(BundleContext context, BundleResponse response);
	}

	/// <summary>
	/// The request a bundle is built for.
	/// </summary>
	public class BundleContext
	{
		public BundleContext(HttpContextBase context, BundleCollection collection, string bundleVirtualPath)
		{
			HttpContext = context;
			BundleCollection = collection;
			BundleVirtualPath = bundleVirtualPath;
		}

		public HttpContextBase HttpContext { get; }

		public BundleCollection BundleCollection { get; }

		public string BundleVirtualPath { get; }
	}

	/// <summary>
	/// Files served together under one virtual path.
	/// </summary>
	public class Bundle
	{
		private readonly List<string> _Files = new List<string>();

		public Bundle(string virtualPath, params IBundleTransform[] transforms)
		{
			Path = virtualPath;
			Transforms = new List<IBundleTransform>(transforms);
		}

		/// <summary>The virtual path the bundle is served at, e.g. ~/Styles/Main.</summary>
		public string Path { get; }

		public IList<IBundleTransform> Transforms { get; }

		/// <summary>The virtual paths of the files, in the order included.</summary>
		public IEnumerable<string> Files => _Files;

		public virtual Bundle Include(params string[] virtualPaths)
		{
			_Files.AddRange(virtualPaths);
			return this;
		}

		/// <summary>
		/// Joins the files and runs the transforms. Without a transform the bundle is served as plain text.
		/// </summary>
		public virtual BundleResponse GenerateBundleResponse(BundleContext context)
		{
			var content = new StringBuilder();
			foreach (string file in _Files)
			{
				content.AppendLine(File.ReadAllText(HostingEnvironment.MapPath(file)));
			}

			var response = new BundleResponse { Content = content.ToString(), ContentType = "text/plain" };
			foreach (IBundleTransform transform in Transforms)
			{
				transform.Process(context, response);
			}
			return response;
		}
	}

	/// <summary>
	/// The bundles of the application, by virtual path.
	/// </summary>
	public class BundleCollection : IEnumerable<Bundle>
	{
		private readonly List<Bundle> _Bundles = new List<Bundle>();

		public void Add(Bundle bundle)
		{
			_Bundles.Add(bundle);
		}

		/// <summary>The bundle served at the virtual path (~/...), or null.</summary>
		public Bundle GetBundleFor(string bundleVirtualPath)
		{
			return _Bundles.FirstOrDefault(b => string.Equals(b.Path, bundleVirtualPath, StringComparison.OrdinalIgnoreCase));
		}

		public IEnumerator<Bundle> GetEnumerator() => _Bundles.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class BundleTable
	{
		public static BundleCollection Bundles { get; } = new BundleCollection();

		/// <summary>
		/// When set, a bundle is linked by its own path; otherwise each file is linked on its own.
		/// </summary>
		public static bool EnableOptimizations { get; set; }
	}

	/// <summary>
	/// Serves the bundles: a request for a bundle's path is answered with the bundle's response.
	/// Registered in Web.config (system.web/httpModules and system.webServer/modules).
	/// </summary>
	public class BundleModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.PostResolveRequestCache += (sender, e) =>
			{
				HttpContext context = ((HttpApplication)sender).Context;
				Bundle bundle = BundleTable.Bundles.GetBundleFor(context.Request.AppRelativeCurrentExecutionFilePath);
				if (bundle != null)
				{
					context.RemapHandler(new BundleHandler(bundle));
				}
			};
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Writes one bundle's response.
	/// </summary>
	public class BundleHandler : IHttpHandler
	{
		private readonly Bundle _Bundle;

		public BundleHandler(Bundle bundle)
		{
			_Bundle = bundle;
		}

		public bool IsReusable => false;

		public void ProcessRequest(HttpContext context)
		{
			BundleResponse response = _Bundle.GenerateBundleResponse(new BundleContext(new HttpContextWrapper(context), BundleTable.Bundles, _Bundle.Path));
			context.Response.ContentType = response.ContentType;
			context.Response.Write(response.Content);
		}
	}

	/// <summary>
	/// Writes the link elements of style bundles into a view.
	/// </summary>
	public static class Styles
	{
		public static IHtmlString Render(params string[] paths)
		{
			var html = new StringBuilder();
			foreach (string path in paths)
			{
				Bundle bundle = BundleTable.Bundles.GetBundleFor(path);
				IEnumerable<string> links = bundle == null || BundleTable.EnableOptimizations ? new[] { path } : bundle.Files;
				foreach (string link in links)
				{
					html.AppendFormat("<link href=\"{0}\" rel=\"stylesheet\"/>", HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(link))).AppendLine();
				}
			}
			return new HtmlString(html.ToString());
		}
	}
}
