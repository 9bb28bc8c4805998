using System.Web.Optimization;

namespace Portal.Code
{
	/// <summary>
	/// A bundle of .less style sheets, served as CSS. No LESS compiler is at hand, so the files
	/// are written in plain CSS (which LESS accepts) and passed through unchanged.
	/// </summary>
	public sealed class LessBundle : Bundle
	{
		public LessBundle(string virtualPath)
			: base(virtualPath, new CssContentTransform())
		{
		}

		private sealed class CssContentTransform : IBundleTransform
		{
			public void Process(BundleContext context, BundleResponse response)
			{
				response.ContentType = "text/css";
			}
		}
	}
}
