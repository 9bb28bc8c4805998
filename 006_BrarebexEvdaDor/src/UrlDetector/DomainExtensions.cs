using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Net;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.WebPortal;

namespace Brarebex.EvdaDor.UrlDetector
{
	/// <summary>
	/// Tells the domains of found URLs that belong to this installation from those of others.
	/// </summary>
	public static class DomainExtensions
	{
		/// <summary>
		/// Gets whether <paramref name="domain"/> belongs to this installation: it or its organizational domain is an owned
		/// domain, it is the host of the portal's external or internal URL, or it is one of <paramref name="additionalDomains"/>.
		/// </summary>
		public static bool IsInternalDomain([NotNull] this string domain, [NotNull] IPublicSuffixList publicSuffixList, [NotNull] IOwnedDomainsService ownedDomainsService, [CanBeNull] IBasicWebPortalConfigurationService webPortalConfigurationService, [CanBeNull] IEnumerable<string> additionalDomains)
		{
			if (domain == null)
			{
				throw new ArgumentNullException(nameof(domain));
			}

			ISet<string> ownedDomains = ownedDomainsService.GetOwnedDomains();
			string organizationalDomain = publicSuffixList.GetOrganizationalDomainOrNull(domain);

			return ownedDomains.Any(d => string.Equals(d, domain, StringComparison.OrdinalIgnoreCase) || string.Equals(d, organizationalDomain, StringComparison.OrdinalIgnoreCase))
				|| IsHostOf(domain, webPortalConfigurationService?.ExternalServerUrl)
				|| IsHostOf(domain, webPortalConfigurationService?.InternalServerUrl)
				|| (additionalDomains != null && additionalDomains.Contains(domain, StringComparer.OrdinalIgnoreCase));
		}

		private static bool IsHostOf(string domain, Uri url) => url != null && string.Equals(url.Host, domain, StringComparison.OrdinalIgnoreCase);
	}
}
