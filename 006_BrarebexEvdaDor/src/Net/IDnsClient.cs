using System.Threading;
using System.Threading.Tasks;
using ARSoft.Tools.Net;
using ARSoft.Tools.Net.Dns;

namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// Sends DNS queries, plain or DNSSEC-validated.
	/// </summary>
	public interface IDnsClient
	{
		/// <summary>
		/// Plain lookup without DNSSEC validation; <c>null</c> when no answer was had.
		/// </summary>
		Task<DnsMessage> ResolveAsync(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, DnsQueryOptions options = null, CancellationToken token = default);

		/// <summary>
		/// Validating lookup; the result carries the DNSSEC validation outcome along with the records.
		/// </summary>
		Task<DnsSecResult<T>> ResolveSecureAsync<T>(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, CancellationToken token = default) where T : DnsRecordBase;
	}
}
