/*
 * Extends the basic DNS lookups. Each host, MX, TXT and reverse lookup also takes a flag that
 * turns DNSSEC off and the type of resolver to ask.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// DNS lookups with a choice of resolver.
	/// </summary>
	public interface IDnsService : IDns
	{
		/// <summary>
		/// Returns a result object rather than throwing, as the "Try" prefix and the result type
		/// suggest, and can be cancelled.
		/// </summary>
		Task<DnsHostNameResult> TryGetHostEntryAsync(string host, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType);

		Task<DnsResult<MXEntry>> TryGetMxEntryAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType);

		Task<DnsResult<string>> TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType);

		/// <summary>
		/// Goes from an address to string results, the reverse of the host lookup.
		/// </summary>
		Task<DnsResult<string>> TryResolveIPAddress(IPAddress address, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType);
	}
}
