using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// Represents the result of a DNS query.
	/// </summary>
	/// <typeparam name="T">The type of the records.</typeparam>
	public class DnsResult<T>
	{
		/// <summary>
		/// Initializes a failed result, which has no records.
		/// </summary>
		/// <param name="query">The name that was queried.</param>
		/// <param name="status">The status of the query.</param>
		public DnsResult(string query, DnsStatusCode status)
		{
			Query = query;
			Status = status;
			Result = Array.Empty<T>();
		}

		/// <summary>
		/// Initializes a successful result.
		/// </summary>
		/// <param name="query">The name that was queried.</param>
		/// <param name="result">The records found; may be empty.</param>
		public DnsResult(string query, [NotNull] IEnumerable<T> result)
		{
			if (result == null)
			{
				throw new ArgumentNullException(nameof(result));
			}

			Query = query;
			Status = DnsStatusCode.Ok;
			Result = result.ToList().AsReadOnly();
		}

		/// <summary>
		/// Initializes a successful result with the DNSSEC status of the answer.
		/// </summary>
		/// <param name="query">The name that was queried.</param>
		/// <param name="result">The records found; may be empty.</param>
		/// <param name="dnsSecStatus">The DNSSEC status; <c>null</c> when it was not checked.</param>
		public DnsResult(string query, [NotNull] IEnumerable<T> result, DnsSecStatus? dnsSecStatus)
			: this(query, result)
		{
			DnsSecStatus = dnsSecStatus;
		}

		/// <summary>
		/// Gets the name that was queried.
		/// </summary>
		public string Query { get; }

		/// <summary>
		/// Gets the status of the query.
		/// </summary>
		public DnsStatusCode Status { get; }

		/// <summary>
		/// Gets the DNSSEC status of the answer; <c>null</c> when it was not checked.
		/// </summary>
		public DnsSecStatus? DnsSecStatus { get; }

		/// <summary>
		/// Gets the records; never <c>null</c>, and empty unless <see cref="Status" /> is <see cref="DnsStatusCode.Ok" />.
		/// </summary>
		[NotNull]
		public IReadOnlyList<T> Result { get; }
	}
}
