using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.DnsManagement
{
	/// <summary>
	/// Checks that required DNS entries exist and raises an issue for each missing one.
	/// </summary>
	public interface IDnsMonitoringService
	{
		void AddRequiredDnsEntry(string dnsName, string name, DnsEntryType entryType, Func<string> localizedCategoryNameProvider);

		void RemoveRequiredDnsEntry(string dnsName);

		void RemoveRequiredDnsEntryByName(string name);

		Task<IEnumerable<DnsEntryStatus>> GetAllAsync(CancellationToken cancellationToken);
	}
}
