/*
 * Adapts the URL classification service to IUrlScanner. It classifies a URL and reports
 * MalwareDetected when any returned category is Malware, Spamware or SuspiciousWebsite.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Cyren;

namespace Portal.Code
{
	[UsedImplicitly]
	internal class CyrenUrlCategorizationService : IUrlScanner
	{
		private static readonly UrlClassificationCategory[] _MalwareCategories =
		{
			UrlClassificationCategory.Malware,
			UrlClassificationCategory.Spamware,
			UrlClassificationCategory.SuspiciousWebsite
		};

		private readonly ICyrenService _CyrenService;

		public CyrenUrlCategorizationService(ICyrenService cyrenService)
		{
			_CyrenService = cyrenService;
		}

		public async ValueTask<UrlScanResult> ScanUrlAsync(Uri url, CancellationToken cancellationToken)
		{
			// A result that contains Spamware alongside any number of harmless categories still
			// intersects to a non-empty set and gives MalwareDetected.
			var categories = await _CyrenService.ClassifyUrlAsync(url, cancellationToken);

			// If there are no categories, or none of the three listed ones, the result is None.
			return _MalwareCategories.Intersect(categories)
				.Any()
					? UrlScanResult.MalwareDetected
					: UrlScanResult.None;
		}
	}
}
