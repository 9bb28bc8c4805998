// Replacement for ARSoft.Tools.Net.Dns.DnsMessage and DnsQueryOptions.
using System.Collections.Generic;

namespace ARSoft.Tools.Net.Dns
{
	/// <summary>
	/// A DNS answer with its sections.
	/// </summary>
	public class DnsMessage
	{
		public ReturnCode ReturnCode { get; set; }

		public List<DnsRecordBase> AnswerRecords { get; } = new List<DnsRecordBase>();

		public List<DnsRecordBase> AuthorityRecords { get; } = new List<DnsRecordBase>();

		public List<DnsRecordBase> AdditionalRecords { get; } = new List<DnsRecordBase>();
	}

	/// <summary>
	/// Options of a query; the callers pass none, so the defaults (recursion desired) apply.
	/// </summary>
	public class DnsQueryOptions
	{
	}
}
