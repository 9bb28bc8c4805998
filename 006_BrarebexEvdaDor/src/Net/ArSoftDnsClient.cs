/*
 * Wraps an ARSoft DNS client, bound to one server and query timeout, behind IDnsClient. Plain
 * lookups go straight to that client, and DNSSEC-validated lookups go through a stub resolver that
 * is built on top of it.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using ARSoft.Tools.Net;
using ARSoft.Tools.Net.Dns;

namespace Brarebex.EvdaDor.Net
{
    internal class ArSoftDnsClient : IDnsClient
    {
        private readonly ARSoft.Tools.Net.Dns.DnsClient _Client;
        private readonly SelfValidatingInternalDnsSecStubResolver _DnsSecResolver;

        public ArSoftDnsClient(IPAddress dnsServer, int queryTimeout)
        {
            _Client = new ARSoft.Tools.Net.Dns.DnsClient(dnsServer, queryTimeout);
            // The validating resolver is given the same client, so secure lookups use the same
            // server and timeout as plain ones. Null is passed as its second argument.
            _DnsSecResolver = new SelfValidatingInternalDnsSecStubResolver(_Client, null);
        }

        public Task<DnsMessage> ResolveAsync(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, DnsQueryOptions options = null, CancellationToken token = default)
        {
            return _Client.ResolveAsync(name, recordType, recordClass, options, token);
        }

        public Task<DnsSecResult<T>> ResolveSecureAsync<T>(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, CancellationToken token = default) where T : DnsRecordBase
        {
            // Only the record type T and the query fields are passed on. Unlike ResolveAsync, this
            // method takes no query options.
            return _DnsSecResolver.ResolveSecureAsync<T>(name, recordType, recordClass, token);
        }
    }
}
