using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// Defines DNS lookups.
	/// </summary>
	public interface IDns
	{
		/// <summary>
		/// Looks up the TXT records of a domain. Failures are reported in
		/// <see cref="DnsResult{T}.Status" />; the task does not fault for DNS errors.
		/// </summary>
		/// <param name="domain">The domain name to look up.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="disableDnsSec"><c>true</c> to skip DNSSEC validation even if it is enabled.</param>
		/// <returns>The TXT records, one string per record with its character strings joined.</returns>
		[NotNull]
		Task<DnsResult<string>> TryGetTextEntriesAsync([NotNull] string domain, CancellationToken cancellationToken, bool disableDnsSec);
	}
}
