using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// How the links of a mail from or to a partner are protected.
	/// </summary>
	public sealed class UrlSafeguardPartnerSettings
	{
		public UrlSafeguardPartnerSettings(UrlProtectionType urlProtection, bool isLinkTrackingEnabled, bool rewriteUrlsInAttachments, bool rewriteHostnames)
		{
			UrlProtection = urlProtection;
			IsLinkTrackingEnabled = isLinkTrackingEnabled;
			RewriteUrlsInAttachments = rewriteUrlsInAttachments;
			RewriteHostnames = rewriteHostnames;
		}

		public UrlProtectionType UrlProtection { get; }

		public bool IsLinkTrackingEnabled { get; }

		public bool RewriteUrlsInAttachments { get; }

		public bool RewriteHostnames { get; }
	}
}
