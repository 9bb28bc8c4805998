/*
 * Resolves DNS queries against an ordered list of servers, moving on to the next server when one
 * times out, throws or returns an unaccepted answer. The constructor splits the caller's overall
 * timeout evenly across the servers and wraps one lazily created client per server, so a client is
 * built only when the loop first reaches its server. Both resolve methods go through
 * QueryAllDnsClients, which walks the servers in order. It returns the first accepted result, or
 * the last server's result even if unaccepted, or default when nothing usable came back or the
 * caller cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ARSoft.Tools.Net;
using ARSoft.Tools.Net.Dns;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net
{
	internal class MultiServerDnsClient : IDnsClient
	{
		/// <summary>
		/// Instantiates a new MultiServerDnsClient class.
		/// </summary>
		/// <param name="dnsServers">The IP addresses of the DNS servers to use.</param>
		/// <param name="queryTimeout">The timeout after which DNS queries are cancelled. Note that this might lead to much greater actual query duration
		/// because all DNS servers will be tried upon timeout on the current DNS server, unless <paramref name="queryTimeout"/> is set to
		/// <see cref="Timeout.InfiniteTimeSpan"/>.</param>
		/// <param name="trace">A <see cref="Trace"/> instance used for tracing information.</param>
		public MultiServerDnsClient([NotNull] IEnumerable<IPAddress> dnsServers, TimeSpan queryTimeout, [NotNull] Trace trace)
		{
			if (dnsServers == null)
				throw new ArgumentNullException(nameof(dnsServers));
			_Trace = trace ?? throw new ArgumentNullException(nameof(trace));

			var dnsServerList = dnsServers.MaterializeIfRequired();
			if (dnsServerList.Count == 0)
				throw new ArgumentOutOfRangeException(nameof(dnsServers));

			// Each server's budget is the total divided by the server count, e.g. a 3-second
			// timeout with 3 servers gives each server 1000 ms; an infinite timeout stays infinite
			// for every server.
			_QueryTimeoutPerDnsServer = queryTimeout == Timeout.InfiniteTimeSpan
				? Timeout.InfiniteTimeSpan
				: TimeSpan.FromMilliseconds(queryTimeout.TotalMilliseconds / Math.Max(1, dnsServerList.Count));
			_Clients = dnsServerList
				.Select(x => (x, new Lazy<IDnsClient>(() => CreateDnsClientInstance(x, _QueryTimeoutPerDnsServer))))
				.ToList();
		}

		/// <summary>
		/// Called when an instance of IDnsClient should be instantiated with arguments matching
		/// this class' constructor.
		/// </summary>
		protected virtual IDnsClient CreateDnsClientInstance(IPAddress dnsServer, TimeSpan queryTimeout)
		{
			// An infinite timeout arrives here as -1 milliseconds.
			return new ArSoftDnsClient(dnsServer, (int)queryTimeout.TotalMilliseconds);
		}

		/// <inheritdoc />
		public Task<DnsMessage> ResolveAsync(
			DomainName name,
			RecordType recordType = RecordType.A,
			RecordClass recordClass = RecordClass.INet,
			DnsQueryOptions options = null,
			CancellationToken token = default)
		{
			return QueryAllDnsClients((client, t) => client.ResolveAsync(name, recordType, recordClass, options, t), IsValidResult, token);
		}

		/// <inheritdoc />
		public Task<DnsSecResult<T>> ResolveSecureAsync<T>(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, CancellationToken token = default)
			where T : DnsRecordBase
		{
			return QueryAllDnsClients((client, t) => client.ResolveSecureAsync<T>(name, recordType, recordClass, t), IsValidResult, token);
		}

		private static bool IsValidResult([CanBeNull] DnsMessage result)
		{
			return result != null && IsSuccessReturnCode(result.ReturnCode);
		}
		
		private static bool IsValidResult<T>([CanBeNull] DnsSecResult<T> result)
			where T : DnsRecordBase
		{
			return result != null && IsSuccessReturnCode(result.ReturnCode);
		}

		private static bool IsSuccessReturnCode(ReturnCode returnCode)
		{
			// NXDOMAIN counts as accepted, so a name reported as nonexistent is returned at once
			// rather than asked of another server; any other code, such as a server failure, moves
			// on to the next server.
			return returnCode == ReturnCode.NoError || returnCode == ReturnCode.NxDomain;
		}

		private async Task<T> QueryAllDnsClients<T>(Func<IDnsClient, CancellationToken, Task<T>> dnsFunc, Func<T, bool> resultSelector, CancellationToken token)
		{
			for (var i = 0; i < _Clients.Count; i++)
			{
				// On the last server an unaccepted result is returned instead of discarded, so
				// callers still see its return code.
				var isAnotherDnsServerAvailable = i < _Clients.Count - 1;
				var (dnsServer, lazyDnsClient) = _Clients[i];
				_Trace.Verbose("Sending request to DNS server '{0}'", dnsServer);
				try
				{
					// The linked token fires on either this server's timeout or the caller's
					// token, and the catch filters below tell the two apart by checking only the
					// caller's token.
					using (var cts = new CancellationTokenSource(_QueryTimeoutPerDnsServer))
					using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
					{
						var result = await dnsFunc(lazyDnsClient.Value, linkedCts.Token);
						if (resultSelector(result))
						{
							_Trace.Verbose("Result was accepted.");

							return result;
						}

						if (isAnotherDnsServerAvailable)
						{
							_Trace.Verbose("Result was not accepted. Trying next DNS server.");
						}
						else
						{
							_Trace.Verbose("Result was not accepted, but no other DNS server is available. We need to use this result anyway.");

							return result;
						}
					}
				}
				catch (OperationCanceledException) when (!token.IsCancellationRequested)
				{
					// cancelled by timeout
					_Trace.Verbose(
						i < _Clients.Count - 1
							? "Request to '{0}' timed out. Trying next DNS server."
							: "Request to '{0}' timed out. No other DNS server is available.", dnsServer);
				}
				catch (OperationCanceledException)
				{
					// cancelled externally
					_Trace.Verbose("Request to '{0}' timed out. No other DNS servers will be tried because the request has been cancelled externally.", dnsServer);
					// Caller cancellation stops the loop at once and yields default(T) rather than
					// an exception.
					return default;
				}
				catch (Exception ex) when (!token.IsCancellationRequested)
				{
					// Other errors are logged and the loop continues only while the caller has not
					// cancelled; once it has, the exception propagates.
					if (isAnotherDnsServerAvailable)
					{
						_Trace.ExceptionAsVerbose(ex, "Request to '{0}' failed. Trying next DNS server.", dnsServer);
					}
					else
					{
						_Trace.ExceptionAsVerbose(ex, "Request to '{0}' failed. No other DNS server is available.", dnsServer);
					}
				}
			}

			// no server was able to resolve the name
			return default;
		}

		private readonly Trace _Trace;
		private readonly TimeSpan _QueryTimeoutPerDnsServer;
		/// <summary>
		/// Servers in constructor order, each paired with its lazily built client; the order
		/// decides which server is asked first.
		/// </summary>
		private readonly IReadOnlyList<(IPAddress, Lazy<IDnsClient>)> _Clients;
	}
}
