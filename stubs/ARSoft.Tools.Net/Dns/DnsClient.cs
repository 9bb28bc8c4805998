// Replacement for ARSoft.Tools.Net.Dns.DnsClient: hands the query on to DnsClient 1.8.0's LookupClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ARSoft.Tools.Net.Dns
{
	/// <summary>
	/// Queries one DNS server over UDP (TCP on truncation).
	/// </summary>
	public class DnsClient
	{
		private readonly global::DnsClient.LookupClient _Client;

		public DnsClient(IPAddress dnsServer, int queryTimeout)
		{
			_Client = new global::DnsClient.LookupClient(new global::DnsClient.LookupClientOptions(new global::DnsClient.NameServer(dnsServer, 53))
			{
				Timeout = TimeSpan.FromMilliseconds(queryTimeout),
				Retries = 0,
				UseCache = false,
				ThrowDnsErrors = false,
				ContinueOnDnsError = false,
				ContinueOnEmptyResponse = false,
			});
		}

		/// <summary>
		/// Sends the query; <c>null</c> when the server gave no answer, as the original does.
		/// </summary>
		public async Task<DnsMessage> ResolveAsync(DomainName name, RecordType recordType = RecordType.A, RecordClass recordClass = RecordClass.INet, DnsQueryOptions options = null, CancellationToken token = default)
		{
			global::DnsClient.IDnsQueryResponse response;
			try
			{
				// This stub ignores the options argument, whereas ARSoft.Tools.Net applies it to
				// the flags of the query it sends.
				response = await _Client.QueryAsync(name.ToString(), (global::DnsClient.QueryType)recordType, (global::DnsClient.QueryClass)recordClass, token).ConfigureAwait(false);
			}
			catch (global::DnsClient.DnsResponseException)
			{
				return null;
			}

			var message = new DnsMessage { ReturnCode = (ReturnCode)response.Header.ResponseCode };
			message.AnswerRecords.AddRange(Convert(response.Answers));
			message.AuthorityRecords.AddRange(Convert(response.Authorities));
			message.AdditionalRecords.AddRange(Convert(response.Additionals));
			return message;
		}

		/// <summary>
		/// Converts the records this replacement has types for; others are left out.
		/// </summary>
		private static IEnumerable<DnsRecordBase> Convert(IEnumerable<global::DnsClient.Protocol.DnsResourceRecord> records)
		{
			// Aaaa, Ns and Soa records are dropped here even though RecordType names them, unlike
			// ARSoft.Tools.Net, which returns a record object for every answer.
			foreach (var record in records)
			{
				var name = DomainName.Parse(record.DomainName.Value);
				var ttl = record.InitialTimeToLive;
				switch (record)
				{
					case global::DnsClient.Protocol.ARecord a:
						yield return new ARecord(name, ttl, a.Address);
						break;
					case global::DnsClient.Protocol.MxRecord mx:
						yield return new MxRecord(name, ttl, mx.Preference, DomainName.Parse(mx.Exchange.Value));
						break;
					case global::DnsClient.Protocol.TxtRecord txt:
						yield return new TxtRecord(name, ttl, string.Concat(txt.Text));
						break;
					case global::DnsClient.Protocol.CNameRecord cname:
						yield return new CNameRecord(name, ttl, DomainName.Parse(cname.CanonicalName.Value));
						break;
					case global::DnsClient.Protocol.PtrRecord ptr:
						yield return new PtrRecord(name, ttl, DomainName.Parse(ptr.PtrDomainName.Value));
						break;
				}
			}
		}
	}
}
