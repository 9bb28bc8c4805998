/*
 * Immutable snapshot of one monitored DNS entry: its name, category label, DNS name, record type
 * and the status code of its latest lookup.
 */
using Brarebex.Net;

namespace Brarebex.EvdaDor.DnsManagement
{
	public class DnsEntryStatus
	{ 
		public DnsEntryStatus(string name, string category, string dnsEntry, DnsEntryType type, DnsStatusCode status)
		{
			Name = name;
			DnsEntry = dnsEntry;
			Status = status;
			Type = type;
			Category = category;
		}

		public string Name { get; }
		public string DnsEntry { get; }
		public DnsStatusCode Status { get; }
		public string Category { get; }
		public DnsEntryType Type { get; }
	}
}
