/*
 * Settings for one monitored DNS name: a display name, the record type to look up, and a function
 * that produces the category label each time it is needed.
 */
using System;
using Brarebex.EvdaDor.DnsManagement;

namespace Brarebex.EvdaDor.DnsManagement
{
	internal class DnsEntryConfiguration
	{
		public DnsEntryConfiguration(string name, Func<string> localizedCategoryNameProvider, DnsEntryType resourceRecordType)
		{
			Name = name;
			LocalizedCategoryNameProvider = localizedCategoryNameProvider;
			ResourceRecordType = resourceRecordType;
		}

		public string Name { get; }
		public Func<string> LocalizedCategoryNameProvider { get; }
		public DnsEntryType ResourceRecordType { get; }
	}
}
