/*
 * Resolves host A records, MX, TXT and PTR entries through a lazily created multi-server client,
 * optionally with DNSSEC validation, and returns result objects that carry a status and a DNSSEC
 * status. Every public lookup goes through ResolveAsync. It tries a secure lookup first when
 * DNSSEC is enabled and not disabled for the call, and falls back to an insecure lookup otherwise
 * or on any failure. Insecure lookups first consult an in-memory cache keyed by name and record
 * type; misses query the server, and successful answers are cached with the TTL capped at one
 * hour. Retries are layered: Try repeats a whole attempt under a per-attempt timeout, and
 * RetryCoreAsync repeats the raw query while it returns null. Expired entries are pruned by a
 * recurring callback and on each cache read, and per-key sets are locked wherever they are read or
 * changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ARSoft.Tools.Net;
using ARSoft.Tools.Net.Dns;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.Common;

namespace Brarebex.EvdaDor.Net
{
    public class DnsClient : IDns
    {
        /// <summary>
        ///     Indicates whether the executing application will require DNSSec validation.
        /// </summary>
        /// <remarks>
        ///     <para>When DNSSec is enabled every result will be validated against the configured
        ///         anchors.</para>
        ///     <para>
        ///         If the DNS results were validated by DNSSec the <see cref="DnsResult{T}.DnsSecStatus" /> of the references
        ///         <see cref="DnsResult{T}" /> object will
        ///         be set <see cref="Brarebex.Net.DnsSecStatus.Secure" />
        ///     </para>
        /// </remarks>
        public bool IsDnsSecEnabled { get; set; }

        /// <summary>
        /// Trace sink supplied by the caller; every lookup opens an operation scope on it and logs
        /// its steps as verbose messages.
        /// </summary>
        private readonly InfiniTec.Diagnostics.Trace _Trace;

        /// <summary>
        ///     Cache to perform DNS queries without online resolving.
        /// </summary>
        private readonly ConcurrentDictionary<DnsMessageCacheKey, ISet<DnsMessageCacheEntry>> _DnsCache
            = new ConcurrentDictionary<DnsMessageCacheKey, ISet<DnsMessageCacheEntry>>();

        /// <summary>
        /// Comma-separated text form of the servers actually in use, kept only for the trace
        /// message in ResolveAsync.
        /// </summary>
        private readonly string _Servers;
        /// <summary>
        /// Created on first use of Value, so GetDnsClient, which subclasses may override, runs at
        /// the first query rather than inside the constructor.
        /// </summary>
        private readonly Lazy<IDnsClient> _Client;

        /// <summary>
        /// Shared comparer that makes each per-key cache set treat entries as equal when their
        /// wrapped records are equal, so one record is stored once.
        /// </summary>
        private static readonly IEqualityComparer<DnsMessageCacheEntry> DnsMessageCacheEqualityComparer = new DnsMessageCacheEntryEqualityComparer();

        /// <summary>
        /// Shared source for shuffling result order and for the random pauses between retries.
        /// </summary>
        private readonly Random _Random = new Random();
        /// <summary>
        /// Per-attempt limit: passed to the multi-server client and used by Try to cancel each
        /// single attempt after five seconds.
        /// </summary>
        private static readonly TimeSpan QueryTimeout = TimeSpan.FromSeconds(5);

        public DnsClient(bool isDnsSecEnabled, InfiniTec.Diagnostics.Trace trace, params IPAddress[] servers)
        {
            IsDnsSecEnabled = isDnsSecEnabled;
            _Trace = trace;
            // CleanupCache is registered as a recurring callback with a ten-minute interval, so
            // expired entries are also dropped for keys that are never queried again.
            Dispatcher.RegisterRecurringCallback(TimeSpan.FromMinutes(10), CleanupCache);

            // A null or empty server array means the DNS servers of the local network interfaces
            // are used.
            if (servers == null || !servers.Any())
            {
                servers = GetLocalDnsServers().ToArray();
            }
            _Servers = servers.Select(e => e.ToString()).Join(", ");

            // The lambda captures servers; after the fallback above, that variable holds the local
            // server list.
            _Client = new Lazy<IDnsClient>(() => GetDnsClient(servers));
        }

        /// <summary>
        /// Collects DNS server addresses from interfaces whose status is Up, keeps IPv4 addresses
        /// only, and removes duplicates reported by several interfaces.
        /// </summary>
        private static IEnumerable<IPAddress> GetLocalDnsServers()
        {
            return
                NetworkInterface.GetAllNetworkInterfaces()
                                .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                                .SelectMany(networkInterface => networkInterface.GetIPProperties().DnsAddresses).Where(e => e.AddressFamily == AddressFamily.InterNetwork)
                                .Distinct();
        }

        /// <summary>
        /// Factory for the underlying client, invoked once through _Client with the servers chosen
        /// in the constructor.
        /// </summary>
        protected virtual IDnsClient GetDnsClient(params IPAddress[] servers)
        {
            return new MultiServerDnsClient(servers, QueryTimeout, _Trace);
        }

        /// <summary>
        ///     Clears the DNS-Cache. If you use it in a server process this is especially useful when some DNS entry are changed
        ///     to
        ///     ensure it will be used after the TTL. By calling this method after the TTL all changes will be take over
        ///     immediately.
        /// </summary>
        public void ClearCache()
        {
            // Empties the whole dictionary; a set already fetched by a running lookup stays usable
            // for that lookup but is no longer reachable from the cache.
            _DnsCache.Clear();
        }

        /// <summary>
        ///     Resolves the IP addresses belonging to the given host entry.
        /// </summary>
        /// <param name="host">
        ///     Host for which the IP-Addresses should be looked up.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Is thrown when <paramref name="host" /> is null.
        /// </exception>
        /// <returns>
        ///     A task that may or may not contain a <see cref="Brarebex.Net.DnsHostNameResult" />.
        /// </returns>
        /// <remarks>
        ///     This function does not handle extended unicode characters correctly. Please use the <see cref="DomainName" />
        ///     methods to convert the host name into an IDN-conform one.
        /// </remarks>
        public Task<DnsHostNameResult> TryGetHostEntryAsync(string host, CancellationToken cancellationToken, bool disableDnsSec)
        {
            using (_Trace.StartOperation("Looking up host entry {0}", host))
            {
                // Null or empty input throws synchronously, because this method is not async; a
                // name that DomainName cannot parse yields a completed task with InvalidQuery and
                // sends no query.
                if (host.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(host));
                }

                if (!DomainName.TryParse(host, out DomainName domainName))
                {
                    _Trace.Verbose("Failed to parse domain name {0}", host);
                    return Task.FromResult(new DnsHostNameResult(host, DnsStatusCode.InvalidQuery));
                }

                return TryGetHostEntryAsync(domainName, cancellationToken, disableDnsSec);
            }
        }

        private async Task<DnsHostNameResult> TryGetHostEntryAsync(DomainName domainName, CancellationToken cancellationToken, bool disableDnsSec)
        {
            using (_Trace.StartOperation("Resolving host entry {0}", domainName))
            {
                List<IPAddress> addresses = new List<IPAddress>();
                // Starts with the queried name, so a CNAME pointing back to it is detected as a
                // loop.
                HashSet<DomainName> processedHosts = new HashSet<DomainName>() { domainName };
                // Stays null until the first answer, then is merged across every step of the CNAME
                // chain.
                DnsSecValidationResult? mergedDnsSecResult = null;
                DomainName nameToLookUp = domainName;
                DomainName hostName = domainName;

                while (true)
                {
                    (ResolveResult<ARecord> item, bool wasSecure) = await ResolveAsync<ARecord>(nameToLookUp, RecordType.A, cancellationToken, disableDnsSec);
                    // A null item means Try used up all attempts without a response; this is
                    // reported as Refused.
                    if (item == null)
                    {
                        _Trace.Verbose("Did not get a response from the DNS resolver.");
                        return new DnsHostNameResult(domainName.ToString(), DnsStatusCode.Refused);
                    }

                    // A negative answer (NXDOMAIN, SERVFAIL, ...) gets the same status as for the
                    // other record types.
                    if (item.ReturnCode != ReturnCode.NoError)
                    {
                        return new DnsHostNameResult(domainName.ToString(), HandleError<IPAddress>(domainName.ToString(), item.ReturnCode).Status);
                    }

                    mergedDnsSecResult = MergeDnsSecResult(mergedDnsSecResult, item.DnsSecResult);

                    _Trace.Verbose("Result is {0}; DNSSec: {1}; Merged DNSSec result: {2}",
                                   item.ReturnCode,
                                   item.DnsSecResult,
                                   mergedDnsSecResult);

                    // Secure results carry no CNAME, so their records are taken as they are,
                    // without filtering by name.
                    if (wasSecure)
                    {
                        hostName = item.Records.Select(e => e.Name).FirstOrDefault();
                        addresses.AddRange(item.Records.Select(e => e.Address));
                        break;
                    }

                    if (item.CName != null)
                    {
                        // A repeated CNAME ends the loop with no addresses collected.
                        if (processedHosts.Contains(item.CName))
                        {
                            _Trace.Verbose("CNAME found but already processed. Ignoring it.");
                            break;
                        }

                        _Trace.Verbose("CNAME found. Following it.");

                        processedHosts.Add(item.CName);
                        nameToLookUp = item.CName;
                    }
                    else
                    {
                        hostName = item.Records.Select(e => e.Name).FirstOrDefault();
                        // Only records owned by the name just queried count; records for other
                        // names in the answer or additional sections are dropped.
                        addresses.AddRange(item.Records.Where(e => e.Name.Equals(nameToLookUp)).Select(e => e.Address));
                        break;
                    }
                }

                _Trace.Verbose("Found {0} results. Final DNSSEC status: {1}.", addresses.Count, mergedDnsSecResult);

                // hostName is null when no records were returned, so the queried name is used
                // instead; the trailing root dot is then removed, so 'h.x.' becomes 'h.x'.
                string targetHostName = (hostName ?? domainName).ToString();
                targetHostName = RemoveTrailingFullStop(targetHostName);

                // OrderBy with a random key gives the addresses a new random order on each call.
                return new DnsHostNameResult(domainName.ToString(), addresses.OrderBy(e => _Random.Next()), GetDnsSecResult(mergedDnsSecResult), targetHostName);
            }
        }

        /// <summary>
        /// Removes one trailing dot only; a name without one is returned unchanged.
        /// </summary>
        private static string RemoveTrailingFullStop(string targetHostName)
        {
            if (targetHostName.EndsWith(".", StringComparison.Ordinal))
            {
                targetHostName = targetHostName.Substring(0, targetHostName.Length - 1);
            }
            return targetHostName;
        }

        /// <summary>
        /// Resolves the MX records of domain and then the addresses of each exchange host. A parse
        /// failure gives InvalidQuery, and no response or a return code other than NoError goes to
        /// HandleError.
        /// </summary>
        public async Task<DnsResult<MXEntry>> TryGetMxEntryAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
        {
            using (_Trace.StartOperation("Looking up mx entry for {0}", domain))
            {
                if (!DomainName.TryParse(domain, out DomainName domainName))
                {
                    _Trace.Verbose("Failed to parse domain name {0}", domain);
                    return new DnsResult<MXEntry>(domain, DnsStatusCode.InvalidQuery);
                }

                _Trace.Verbose("Resolving MX record.");
                (ResolveResult<MxRecord> result, _) = await ResolveAsync<MxRecord>(domainName, RecordType.Mx, cancellationToken, disableDnsSec);

                if (result == null || result.ReturnCode != ReturnCode.NoError)
                {
                    return HandleError<MXEntry>(domain, result?.ReturnCode);
                }

                _Trace.Verbose("Result: {0}. Converting entry.", result.ReturnCode);
                return await ConvertDnsEntriesToMxHostEntry(domain, result, cancellationToken, disableDnsSec);
            }
        }

        /// <summary>
        /// Builds one MXEntry per distinct exchange host that has at least one address. The DNSSEC
        /// status starts with the MX answer's status and is merged with the status of each resolved
        /// host.
        /// </summary>
        private async Task<DnsResult<MXEntry>> ConvertDnsEntriesToMxHostEntry(string host, ResolveResult<MxRecord> mxRecord, CancellationToken cancellationToken, bool disableDnsSec)
        {
            HashSet<DomainName> hosts = new HashSet<DomainName>();
            List<MXEntry> result = new List<MXEntry>();
            DnsSecValidationResult? dnsSecStatus = mxRecord.DnsSecResult;

            foreach (MxRecord entry in mxRecord.Records)
            {
                _Trace.Verbose("Processing entry {0}. Preference {1}", entry.ExchangeDomainName, entry.Preference);
                DomainName exchangeDomainName = entry.ExchangeDomainName;

                // Several MX records can name the same host; only the first of them is processed.
                if (hosts.Contains(entry.ExchangeDomainName))
                {
                    continue;
                }

                hosts.Add(exchangeDomainName);
                // A name with zero labels is the root name, which has no address to resolve.
                if (exchangeDomainName.LabelCount == 0)
                {
                    continue;
                }

                string name = RemoveTrailingFullStop(exchangeDomainName.ToString());
                // An exchange written as an address literal is kept with that single address, and
                // no lookup is made.
                if (IPAddress.TryParse(name, out var ip))
                {
                    result.Add(new MXEntry(name, new[] { ip }, entry.Preference, exchangeDomainName.ToString()));
                    continue;
                }

                // Uses the private overload, so the already parsed name is not parsed again and
                // CNAMEs are followed.
                var resolveResult = await TryGetHostEntryAsync(exchangeDomainName, cancellationToken, disableDnsSec);
                if (resolveResult.Status != DnsStatusCode.Ok)
                {
                    _Trace.Verbose("Resolve failed. Error: {0}", resolveResult);
                    continue;
                }

                dnsSecStatus = MergeDnsSecResult(dnsSecStatus, resolveResult.DnsSecStatus);
                _Trace.Verbose("DNSSEC status: {0}", dnsSecStatus);

                if (!resolveResult.Result.Any())
                {
                    _Trace.Verbose("Host {0} has no associated IP addresses. This entry will be ignored.", exchangeDomainName);
                    continue;
                }

                result.Add(new MXEntry(name, resolveResult.Result, entry.Preference, resolveResult.TargetHostName));
            }

            // Sorted by Priority; entries with equal Priority get a random order on each call.
            return new DnsResult<MXEntry>(host,
                                          result.OrderBy(entry => entry.Priority).ThenBy(e => _Random.Next()).Execute(),
                                          GetDnsSecResult(dnsSecStatus));
        }

        /// <summary>
        /// Combines the DNSSEC results of several lookups: the new value is returned when no
        /// previous value exists or the two match; any disagreement yields Indeterminate. Examples:
        /// null then Signed gives Signed, Signed then Signed stays Signed, Signed then Unsigned
        /// gives Indeterminate, and Signed then null also gives Indeterminate. Indeterminate
        /// differs from every other value, so once reached it stays for every later merge.
        /// </summary>
        private static DnsSecValidationResult? MergeDnsSecResult(DnsSecValidationResult? existingValue, DnsSecValidationResult? newValue)
        {
            if (existingValue.HasValue && existingValue != newValue)
            {
                return DnsSecValidationResult.Indeterminate;
            }

            return newValue;
        }

        /// <summary>
        /// Accepts a DnsSecStatus by casting it to DnsSecValidationResult; the cast maps by
        /// underlying numeric value, not by member name.
        /// </summary>
        private static DnsSecValidationResult? MergeDnsSecResult(DnsSecValidationResult? existingValue, DnsSecStatus? newValue)
        {
            return MergeDnsSecResult(existingValue, (DnsSecValidationResult?)newValue);
        }

        /// <summary>
        /// Resolves the TXT records of domain into their text data, with the same parse and error
        /// handling as the MX lookup.
        /// </summary>
        public async Task<DnsResult<string>> TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
        {
            using (_Trace.StartOperation("Looking up text entries for {0}", domain))
            {
                if (!DomainName.TryParse(domain, out DomainName domainName))
                {
                    _Trace.Verbose("Failed to parse domain name {0}", domain);
                    return new DnsResult<string>(domain, DnsStatusCode.InvalidQuery);
                }

                (ResolveResult<TxtRecord> result, _) = await ResolveAsync<TxtRecord>(domainName, RecordType.Txt, cancellationToken, disableDnsSec);

                if (result == null || result.ReturnCode != ReturnCode.NoError)
                {
                    return HandleError<string>(domain, result?.ReturnCode);
                }

                IReadOnlyList<string> list = result.Records.Select(d => d.TextData).Execute();
                _Trace.Verbose("Result: {0}", string.Join(", ", list));
                return new DnsResult<string>(domain, list, GetDnsSecResult(result.DnsSecResult));
            }
        }

        /// <summary>
        /// Translates the resolver's validation result into the public status: Signed maps to
        /// Secure, Unsigned to Insecure, and Indeterminate and Bogus keep their names. Null stays
        /// null, and an undefined value throws InvalidEnumArgumentException.
        /// </summary>
        private DnsSecStatus? GetDnsSecResult(DnsSecValidationResult? dnsSecResult)
        {
            if (dnsSecResult == null)
            {
                return null;
            }

            switch (dnsSecResult.Value)
            {
                case DnsSecValidationResult.Indeterminate:
                    return DnsSecStatus.Indeterminate;

                case DnsSecValidationResult.Signed:
                    return DnsSecStatus.Secure;

                case DnsSecValidationResult.Unsigned:
                    return DnsSecStatus.Insecure;

                case DnsSecValidationResult.Bogus:
                    return DnsSecStatus.Bogus;
            }

            throw new InvalidEnumArgumentException(nameof(dnsSecResult), (int)dnsSecResult.Value, typeof(DnsSecValidationResult));
        }

        /// <summary>
        /// Builds the reverse-lookup name from the address bytes in reverse order, each written as
        /// a decimal number, followed by in-addr or ip6 and then arpa; for an IPv4 address a.b.c.d
        /// this gives d.c.b.a.in-addr.arpa. Errors and results are reported against that reverse
        /// name, not against the original address.
        /// </summary>
        public async Task<DnsResult<string>> TryResolveIPAddress(IPAddress address, CancellationToken cancellationToken, bool disableDnsSec)
        {
            using (_Trace.StartOperation("Looking up ip address {0}", address))
            {
                string ptrDomain = string.Join(".", Enumerable.Reverse(address.GetAddressBytes()).Select(b => b.ToString(CultureInfo.InvariantCulture)).Concat(new[] { GetPtrDomain(address), "arpa" }));
                (ResolveResult<PtrRecord> result, _) = await ResolveAsync<PtrRecord>(DomainName.Parse(ptrDomain), RecordType.Ptr, cancellationToken, disableDnsSec);

                if (result == null || result.ReturnCode != ReturnCode.NoError)
                {
                    return HandleError<string>(ptrDomain, result?.ReturnCode);
                }

                // Names are rebuilt by joining the labels with dots, so they carry no trailing
                // dot.
                IReadOnlyList<string> list = result.Records.Select(d => d.PointerDomainName.Labels.Join(".")).Execute();

                // A NoError answer without any PTR records is reported as a server failure.
                if (!list.Any())
                {
                    return new DnsResult<string>(ptrDomain, DnsStatusCode.NameServerFailure);
                }

                _Trace.Verbose("Result: {0}", string.Join(", ", list));
                return new DnsResult<string>(ptrDomain, list, GetDnsSecResult(result.DnsSecResult));
            }
        }

        /// <summary>
        /// Maps a failed query to a status: only NxDomain becomes NoSuchDomain, and every other
        /// code, including null when no response arrived, becomes NameServerFailure.
        /// </summary>
        private DnsResult<T> HandleError<T>(string query, ReturnCode? returnCode)
        {
            _Trace.Verbose("DNS query {0} returned status code {1}.", query, returnCode);

            if (returnCode == ReturnCode.NxDomain)
            {
                return new DnsResult<T>(query, DnsStatusCode.NoSuchDomain);
            }

            return new DnsResult<T>(query, DnsStatusCode.NameServerFailure);
        }

        /// <summary>
        /// Common shape of secure, insecure and cached answers. CName is set only by insecure
        /// server lookups; DnsSecResult is null for cache hits and Unsigned for insecure server
        /// lookups.
        /// </summary>
        private sealed class ResolveResult<T>
            where T : DnsRecordBase
        {
            public IEnumerable<T> Records { get; }

            public DomainName CName { get; }

            public ReturnCode ReturnCode { get; }

            public DnsSecValidationResult? DnsSecResult { get; }

            public ResolveResult(ReturnCode returnCode, IEnumerable<T> records, DomainName cName, DnsSecValidationResult? dnsSecResult)
            {
                Records = records.MaterializeIfRequired();
                CName = cName;
                ReturnCode = returnCode;
                DnsSecResult = dnsSecResult;
            }
        }

        /// <summary>
        ///     Holds a cached DNS message belonging to a specific domain and record type.
        /// </summary>
        private sealed class DnsMessageCacheEntry
        {
            public DnsRecordBase Entry { get; }

            /// <summary>
            /// TTL in seconds, capped at 3600 by the setter on every assignment, including the
            /// lowering done in CacheResult. Example: a record with a TTL of 86400 is kept for at
            /// most one hour.
            /// </summary>
            private int _TimeToLive;

            public int TimeToLive
            {
                get => _TimeToLive;
                set => _TimeToLive = Math.Min(3600, value);
            }

            /// <summary>
            /// Compares the milliseconds since creation with the TTL in seconds; the cap keeps
            /// TimeToLive * 1000 at no more than 3,600,000, and a TTL of 0 expires once one
            /// millisecond has passed.
            /// </summary>
            public bool IsExpired => _Created.ElapsedMilliseconds > TimeToLive * 1000;

            /// <summary>
            /// Timing starts when the entry is constructed in CacheResult.
            /// </summary>
            private readonly Stopwatch _Created = Stopwatch.StartNew();

            /// <summary>
            /// Initializes a new instance of the <see cref="DnsMessageCacheEntry"/> class.
            /// </summary>
            /// <param name="entry">
            /// The entry that should be cached. 
            /// </param>
            public DnsMessageCacheEntry(DnsRecordBase entry)
            {
                Entry = entry;
                TimeToLive = entry.TimeToLive;
            }
        }

        /// <summary>
        /// Cache dictionary key: two keys are equal when their names are equal under DomainName's
        /// Equals and their record types match.
        /// </summary>
        private sealed class DnsMessageCacheKey : IEquatable<DnsMessageCacheKey>
        {
            private readonly DomainName _Name;
            private readonly RecordType _RecordType;

            public DnsMessageCacheKey(DomainName name, RecordType recordType)
            {
                _Name = name;
                _RecordType = recordType;
            }

            public bool Equals(DnsMessageCacheKey other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return Equals(_Name, other._Name) && _RecordType == other._RecordType;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((DnsMessageCacheKey)obj);
            }

            public override int GetHashCode()
            {
                // Combines the name's hash with the record type by multiplying by 397 and XOR-ing;
                // a null name contributes 0.
                return ((_Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(_Name) : 0) * 397) ^ (int)_RecordType;
            }

            public static bool operator ==(DnsMessageCacheKey left, DnsMessageCacheKey right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(DnsMessageCacheKey left, DnsMessageCacheKey right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// Treats two cache entries as equal when their records are equal, so a HashSet keeps one
        /// entry per record; two nulls count as equal.
        /// </summary>
        private sealed class DnsMessageCacheEntryEqualityComparer : IEqualityComparer<DnsMessageCacheEntry>
        {
            public bool Equals(DnsMessageCacheEntry x, DnsMessageCacheEntry y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                return x.Entry.Equals(y.Entry);
            }

            public int GetHashCode(DnsMessageCacheEntry obj)
            {
                return obj.Entry.GetHashCode();
            }
        }

        /// <summary>
        /// Recurring callback that prunes every key; ConcurrentDictionary allows enumeration while
        /// other threads change it. Any exception is swallowed, and the method always returns true.
        /// </summary>
        private bool CleanupCache()
        {
            try
            {
                foreach (var entry in _DnsCache)
                {
                    RemoveExpiredEntries(entry);
                }
            }
            catch
            {
                // Nothing to do
            }

            return true;
        }

        /// <summary>
        /// Locks the set just as the lookup and caching paths do, removes expired entries, and
        /// drops the key once the set is empty.
        /// </summary>
        private void RemoveExpiredEntries(KeyValuePair<DnsMessageCacheKey, ISet<DnsMessageCacheEntry>> entry)
        {
            lock (entry.Value)
            {
                entry.Value.Remove(e => e.IsExpired);

                if (entry.Value.Count == 0)
                {
                    _DnsCache.TryRemove(entry.Key);
                }
            }
        }

        /// <summary>
        /// Runs action up to four times. counter starts at 3, and the loop continues while counter
        /// is still 0 or more after each decrement, with a random pause of 100 to 499 ms after each
        /// of the first three failures. An attempt fails when it returns null or times out after
        /// QueryTimeout. If the caller's token is cancelled, the exception propagates instead, and
        /// other exceptions are not caught. After four failures the result is null.
        /// </summary>
        private async Task<T> Try<T>([InstantHandle] Func<CancellationToken, Task<T>> action, CancellationToken cancellationToken)
            where T : class
        {
            int counter = 3;
            do
            {
                // Each attempt gets a fresh timeout linked with the caller's token, so either one
                // can cancel it.
                using (var cts = new CancellationTokenSource(QueryTimeout))
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken))
                {
                    try
                    {
                        T result = await action(linkedCts.Token);

                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                    {
                        // Ignore this exception and just retry.
                    }
                }

                counter--;

                if (counter >= 0)
                {
                    // Cancelling the caller's token during the pause throws from Task.Delay.
                    await Task.Delay(_Random.Next(100, 500), cancellationToken);
                }
            }
            while (counter >= 0);

            return null;
        }

        /// <summary>
        ///     Resolves the specified name into entries of the given record.
        /// </summary>
        /// <typeparam name="T">
        ///     Type of the record to resolve.
        /// </typeparam>
        /// <param name="name">
        ///     Name of the DNS entry that should be resolved.
        /// </param>
        /// <param name="cancellationToken">
        ///     A cancellation token to cancel the process.
        /// </param>
        /// <param name="disableDnsSec">
        ///     Indicates whether DNSSec validation should be disabled for this request.
        /// </param>
        /// <returns>
        ///     A <see cref="ResolveResult{T}" /> and a value indicating whether the secure lookup succeeded.
        /// </returns>
        /// <remarks>
        ///     If DNSSec is enabled a secure lookup is performed first. If it fails we use the results from an insecure
        ///     request. The returned DnsSecValidationResult then is Unsigned.
        /// </remarks>
        private async Task<(ResolveResult<T> Result, bool WasSecure)> ResolveAsync<T>(DomainName name,
            RecordType recordType,
            CancellationToken cancellationToken,
            bool disableDnsSec)
            where T : DnsRecordBase
        {
            _Trace.Verbose("Using DNS servers {0}. DNSSec globally enabled: {1}. DNSSec disabled for this request: {2}.", _Servers, IsDnsSecEnabled, disableDnsSec);

            // DNSSEC is tried only when it is enabled on this client and not disabled for this
            // call; IsDnsSecEnabled is read on each call, so changing it affects later lookups.
            if (IsDnsSecEnabled && !disableDnsSec)
            {
                _Trace.Verbose("DNSSEC is enabled. Trying secure lookup.");
                try
                {
                    // The secure answer bypasses the cache and carries no CNAME, so
                    // TryGetHostEntryAsync follows no chain for it.
                    var result = await Try(token => _Client.Value.ResolveSecureAsync<T>(name, recordType, RecordClass.INet, token), cancellationToken);
                    _Trace.Verbose("Lookup yielded {0} items. DNSSEC status: {1}", result.Records.Count, result.ValidationResult);

                    return (new ResolveResult<T>(result.ReturnCode, result.Records, null, result.ValidationResult), true);
                }
                catch (Exception e)
                {
                    // Any exception from the secure path leads to the insecure lookup below.
                    _Trace.ExceptionAsVerbose(e, "Secure lookup failed. Continuing with unsecure lookup. Error: {0}", e.Message);
                }
            }

            // Null when every Try attempt fails; callers treat that as no response.
            var insecureResult = await Try(token => ResolveInsecureAsync<T>(name, recordType, token), cancellationToken);

            return (insecureResult, false);
        }

        /// <summary>
        ///     Resolves the specified name into entries of the given record.
        /// </summary>
        /// <typeparam name="T">
        ///     Type of the record to resolve.
        /// </typeparam>
        /// <param name="name">
        ///     Name of the DNS entry that should be resolved.
        /// </param>
        /// <param name="cancellationToken">
        ///     A cancellation token to cancel the process.
        /// </param>
        /// <returns>
        ///     A <see cref="ResolveResult{T}" /> object.
        /// </returns>
        private Task<ResolveResult<T>> ResolveInsecureAsync<T>(DomainName name, RecordType recordType, CancellationToken cancellationToken)
            where T : DnsRecordBase
        {
            // Serves from the cache while the key still has unexpired records, and otherwise
            // queries the server. Expired entries are pruned under the set's lock, and a key left
            // empty is removed so the next call misses cleanly.
            DnsMessageCacheKey cacheKey = new DnsMessageCacheKey(name, recordType);

            _Trace.Verbose("Looking up record in cache.");

            if (_DnsCache.TryGetValue(cacheKey, out var cachedRecords))
            {
                _Trace.Verbose("Found a cached entry.");
                lock (cachedRecords)
                {
                    _Trace.Verbose("Removing expired items");
                    cachedRecords.Remove(e => e.IsExpired);

                    if (cachedRecords.Any())
                    {
                        _Trace.Verbose("Still valid items in the cache. Using the cached values.");
                        // A cache hit reports NoError, no CNAME and a null DNSSEC result; the
                        // records are copied into a list while the lock is held.
                        return
                            Task.FromResult(new ResolveResult<T>(ReturnCode.NoError,
                                                                 cachedRecords.Select(e => e.Entry).Cast<T>().ToList(),
                                                                 null,
                                                                 null));
                    }
                    else
                    {
                        _Trace.Verbose("No more valid items in the cache. Removing it.");
                        _DnsCache.TryRemove(cacheKey);
                    }
                }
            }

            _Trace.Verbose("Cache yielded no results. Looking up {0} record for {1}", recordType, name);
            return ResolveInsecureInternalAsync<T>(name, recordType, cancellationToken);
        }

        /// <summary>
        /// Queries the server, returns null when no message arrives, and caches the records of a
        /// successful, non-empty answer.
        /// </summary>
        private async Task<ResolveResult<T>> ResolveInsecureInternalAsync<T>(DomainName name, RecordType recordType, CancellationToken cancellationToken)
            where T : DnsRecordBase
        {
            DnsMessage dnsMessage = await RetryCoreAsync(name, recordType, cancellationToken);

            if (dnsMessage == null)
            {
                return null;
            }

            // Answer and additional records are searched together, both for T records and for the
            // first CNAME.
            var dnsResult = dnsMessage.AnswerRecords.Concat(dnsMessage.AdditionalRecords)
                                      .MaterializeIfRequired();

            _Trace.Verbose("Lookup result: {0}; Got {1} answers.", dnsMessage.ReturnCode, dnsResult.Count);

            if (dnsMessage.ReturnCode == ReturnCode.NoError
                && dnsResult.Any())
            {
                // Only answer records on the queried name's CNAME chain are cached; additional
                // records are not.
                CacheResult(GetAnswerRecordsForQuery(dnsMessage.AnswerRecords, name));
            }

            List<T> result = dnsResult.OfType<T>().ToList();
            _Trace.Verbose("Found {0} entries for {1} records on {2}.", result.Count, recordType, name);
            // The CNAME target is reported even when T records were also found;
            // TryGetHostEntryAsync then follows the CNAME instead of using those records.
            return new ResolveResult<T>(dnsMessage.ReturnCode, result, dnsResult.OfType<CNameRecord>().FirstOrDefault()?.CanonicalName, DnsSecValidationResult.Unsigned);
        }

        /// <summary>
        /// Computes the set of names reachable from name through CNAME records in the answer,
        /// repeating until a pass adds no new name, then keeps only the answer records owned by
        /// those names. Example: answers a CNAME b, b CNAME c, c A and an unrelated d A give the
        /// names {a, b, c} and drop the d record. Because names only grows and Add returns false
        /// for known names, a CNAME cycle still ends the loop.
        /// </summary>
        private static IEnumerable<DnsRecordBase> GetAnswerRecordsForQuery(IEnumerable<DnsRecordBase> answerRecords, DomainName name)
        {
            List<DnsRecordBase> records = answerRecords.ToList();
            HashSet<DomainName> names = new HashSet<DomainName> { name };
            bool added;
            do
            {
                added = false;
                foreach (CNameRecord cname in records.OfType<CNameRecord>().Where(e => names.Contains(e.Name)).ToList())
                {
                    if (names.Add(cname.CanonicalName))
                    {
                        added = true;
                    }
                }
            }
            while (added);

            return records.Where(e => names.Contains(e.Name)).ToList();
        }

        /// <summary>
        /// Calls the client up to five times while it returns null, pausing a random 50 to 199 ms
        /// after each null; exceptions propagate to Try.
        /// </summary>
        private async Task<DnsMessage> RetryCoreAsync(DomainName name, RecordType recordType, CancellationToken cancellationToken)
        {
            int counter = 5;
            do
            {
                var message = await _Client.Value.ResolveAsync(name, recordType, RecordClass.INet, null, cancellationToken);
                if (message != null)
                {
                    return message;
                }

                counter--;
                await Task.Delay(_Random.Next(50, 200), cancellationToken);
            } while (counter > 0);
            return null;
        }

        /// <summary>
        /// Groups records by owner name and type, then replaces each group's cached set under its
        /// lock: old entries are cleared, and every new entry gets the group's lowest TTL so the
        /// whole group expires together. Example: two A records with TTLs of 300 and 600 are both
        /// stored with 300.
        /// </summary>
        private void CacheResult(IEnumerable<DnsRecordBase> entries)
        {
            _Trace.Verbose("Lookup successful. Caching result.");
            var records = entries.GroupBy(x => new DnsMessageCacheKey(x.Name, x.RecordType))
                                 .ToDictionary(k => k.Key, v => v.MaterializeIfRequired());
            foreach (var pair in records)
            {
                var set = _DnsCache.GetOrAdd(pair.Key, messageCacheKey => new HashSet<DnsMessageCacheEntry>(DnsMessageCacheEqualityComparer));
                lock (set)
                {
                    set.Clear();
                    var dnsCacheEntries = pair.Value.Select(x => new DnsMessageCacheEntry(x))
                                              .MaterializeIfRequired();
                    var lowestTimeToLive = dnsCacheEntries.Min(x => x.TimeToLive);

                    foreach (var dnsCacheEntry in dnsCacheEntries.Where(x => x.TimeToLive != lowestTimeToLive))
                    {
                        _Trace.Verbose("Changing TTL from {0} to {1} seconds for '{2}'", dnsCacheEntry.TimeToLive, lowestTimeToLive, dnsCacheEntry.Entry);
                        dnsCacheEntry.TimeToLive = lowestTimeToLive;
                    }

                    // AddRange uses the set's comparer, so equal records within one answer
                    // collapse into a single entry.
                    set.AddRange(dnsCacheEntries);
                }
            }
        }

        /// <summary>
        /// Chooses the reverse zone label: in-addr for IPv4 and ip6 for every other address family.
        /// </summary>
        private static string GetPtrDomain(IPAddress ipAddress)
        {
            return ipAddress.AddressFamily == AddressFamily.InterNetwork ? "in-addr" : "ip6";
        }
    }
}
