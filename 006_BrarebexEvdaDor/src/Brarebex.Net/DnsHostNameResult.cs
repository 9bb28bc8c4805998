using System.Collections.Generic;
using System.Net;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// Represents the addresses a host name resolves to.
	/// </summary>
	public class DnsHostNameResult : DnsResult<IPAddress>
	{
		/// <summary>
		/// Initializes a failed result.
		/// </summary>
		public DnsHostNameResult(string query, DnsStatusCode status)
			: base(query, status)
		{
		}

		/// <summary>
		/// Initializes a successful result.
		/// </summary>
		/// <param name="query">The host name that was queried.</param>
		/// <param name="result">The addresses found.</param>
		/// <param name="dnsSecStatus">The DNSSEC status; <c>null</c> when it was not checked.</param>
		/// <param name="targetHostName">The host name the addresses belong to, after following CNAME records.</param>
		public DnsHostNameResult(string query, [NotNull] IEnumerable<IPAddress> result, DnsSecStatus? dnsSecStatus, string targetHostName)
			: base(query, result, dnsSecStatus)
		{
			TargetHostName = targetHostName;
		}

		/// <summary>
		/// Gets the host name the addresses belong to, after following CNAME records.
		/// </summary>
		public string TargetHostName { get; }
	}
}
