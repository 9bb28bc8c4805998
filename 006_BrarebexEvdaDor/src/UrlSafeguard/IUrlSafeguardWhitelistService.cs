using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.UrlSafeguard
{
	/// <summary>
	/// Tells whether domains are on the curated or the manually kept URL Safeguard whitelist.
	/// </summary>
	public interface IUrlSafeguardWhitelistService
	{
		Task<bool> IsDomainWhitelistedAsync(string domain);

		/// <summary>
		/// Returns those of the given domains that are whitelisted.
		/// </summary>
		Task<IEnumerable<string>> GetWhitelistedDomainsAsync(IEnumerable<string> domains);
	}
}
