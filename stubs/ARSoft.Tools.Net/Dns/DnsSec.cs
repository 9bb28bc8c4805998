// Replacement for ARSoft.Tools.Net's validating stub resolver. DnsClient 1.8.0 does not validate
// DNSSEC, so a validating lookup throws NotSupportedException; the callers then fall back to the
// plain lookup.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ARSoft.Tools.Net.Dns
{
	/// <summary>
	/// Cache of a resolver.
	/// </summary>
	public interface IResolverCache
	{
	}

	/// <summary>
	/// Records of a validating lookup with the validation outcome.
	/// </summary>
	public class DnsSecResult<T> where T : DnsRecordBase
	{
		public DnsSecResult(ReturnCode returnCode, List<T> records, DnsSecValidationResult validationResult)
		{
			ReturnCode = returnCode;
			Records = records;
			ValidationResult = validationResult;
		}

		public ReturnCode ReturnCode { get; }

		public List<T> Records { get; }

		public DnsSecValidationResult ValidationResult { get; }
	}

	/// <summary>
	/// Resolver validating DNSSEC itself over a <see cref="DnsClient"/>.
	/// </summary>
	public class SelfValidatingInternalDnsSecStubResolver
	{
		public SelfValidatingInternalDnsSecStubResolver(DnsClient dnsClient, IResolverCache resolverCache)
		{
		}

		/// <summary>
		/// Not available: DnsClient 1.8.0 neither asks for nor checks DNSSEC signatures.
		/// </summary>
		public Task<DnsSecResult<T>> ResolveSecureAsync<T>(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, CancellationToken token = default) where T : DnsRecordBase
		{
			throw new NotSupportedException("DNSSEC validation is not available: DnsClient 1.8.0 does not validate signatures.");
		}
	}
}
