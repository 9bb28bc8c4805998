using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// Provides the <see cref="IDns" /> instance the application uses for DNS lookups.
	/// </summary>
	public static class Dns
	{
		private static IDns _Instance = new SystemDns();

		/// <summary>
		/// Gets or sets the DNS implementation. By default, queries go to the DNS servers configured on
		/// the network interfaces of this machine, without DNSSEC validation; a service replaces it with
		/// its configured implementation at startup.
		/// </summary>
		[NotNull]
		public static IDns Instance
		{
			get => _Instance;
			set => _Instance = value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// Queries the DNS servers of this machine through the DnsClient library.
		/// </summary>
		private sealed class SystemDns : IDns
		{
			private readonly global::DnsClient.LookupClient _Client = new global::DnsClient.LookupClient();

			public async Task<DnsResult<string>> TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
			{
				global::DnsClient.IDnsQueryResponse response;
				try
				{
					response = await _Client.QueryAsync(domain, global::DnsClient.QueryType.TXT, cancellationToken: cancellationToken).ConfigureAwait(false);
				}
				catch (ArgumentException)
				{
					return new DnsResult<string>(domain, DnsStatusCode.InvalidQuery);
				}
				catch (global::DnsClient.DnsResponseException ex)
				{
					return new DnsResult<string>(domain, ToStatusCode((int)ex.Code));
				}

				return response.HasError
					? new DnsResult<string>(domain, ToStatusCode((int)response.Header.ResponseCode))
					: new DnsResult<string>(domain, response.Answers.TxtRecords().Select(record => string.Concat(record.Text)));
			}

			/// <summary>
			/// DNS response codes map to the status of the same value; a timeout or an unreachable
			/// server is a name server failure.
			/// </summary>
			private static DnsStatusCode ToStatusCode(int responseCode)
			{
				return responseCode >= (int)DnsStatusCode.Ok && responseCode <= (int)DnsStatusCode.Refused ? (DnsStatusCode)responseCode : DnsStatusCode.NameServerFailure;
			}
		}
	}
}
