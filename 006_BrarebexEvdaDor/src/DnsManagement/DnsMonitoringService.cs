/*
 * Watches a set of required DNS records and keeps an issue for each record in step with its lookup
 * result. Entries live in a concurrent map keyed by DNS name. The constructor schedules a check of
 * all entries every two minutes, and adding an entry checks it at once. Each check resolves the
 * record with the external resolver by record type and then either reports a DnsEntryMissingIssue
 * or reports one with status Solved. GetAllAsync runs the same lookups on demand and returns their
 * statuses without touching issues.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Microsoft.Extensions.Logging;
using Brarebex.Net;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net;
using Brarebex.EvdaDor.Properties;
using Brarebex.Text;

using InfiniTec.Threading;

namespace Brarebex.EvdaDor.DnsManagement
{
	[UsedImplicitly]
	public class DnsMonitoringService : IDnsMonitoringService
	{
		/// <summary>
		/// Keyed by DNS name, so adding the same name again replaces its configuration.
		/// </summary>
		private readonly ConcurrentDictionary<string, DnsEntryConfiguration> _Entries = new ConcurrentDictionary<string, DnsEntryConfiguration>();
		private readonly Lazy<IIssueService> _IssueService;
		private readonly InfiniTec.Diagnostics.Trace _Trace = new InfiniTec.Diagnostics.Trace("Brarebex.EvdaDor.DnsManagement.DnsMonitoringService");

		public DnsMonitoringService([NotNull] Lazy<IIssueService> issueService, [NotNull] IDiagnosticsService diagnosticsService)
		{
			if (diagnosticsService == null)
				throw new ArgumentNullException(nameof(diagnosticsService));

			_IssueService = issueService ?? throw new ArgumentNullException(nameof(issueService));
			diagnosticsService.RegisterTraceCategory("DNS Record Monitoring", _Trace);

			// Runs from the constructor, so an override executes before any derived constructor
			// body.
			InitiatePeriodicCheck();
		}

		protected virtual void InitiatePeriodicCheck()
		{
			Dispatcher.RegisterAsyncRecurringCallback(TimeSpan.FromMinutes(2), CheckDnsRecordsAsync);
		}

		protected async Task<bool> CheckDnsRecordsAsync()
		{
			// Every entry is checked concurrently, and each check handles its own exceptions.
			await InfiniTec.Collection.Generic.TaskExtension.WhenAll(_Entries.Select(e => CheckAndReportDnsRecordAsync(e.Key, e.Value)));
			return true;
		}

		private async Task CheckAndReportDnsRecordAsync(string dnsEntry, DnsEntryConfiguration configuration)
		{
			try
			{
				// CheckDnsRecordAsync throws NotSupportedException when no IDnsService is
				// available and also for a record type other than A or Text. Both cases are only
				// traced below, and no issue is reported.
				DnsStatusCode result = await CheckDnsRecordAsync(dnsEntry, configuration, CancellationToken.None);
				// Ok marks the entry's issue solved, NoSuchDomain reports the record as missing,
				// and every other status reports a generic error and traces a warning.
				switch (result)
				{
					case DnsStatusCode.Ok:
						ResolveIssue(dnsEntry, configuration);
						break;

					case DnsStatusCode.NoSuchDomain:
						// The lambda lets the issue's action rerun this same check for the same
						// entry.
						_IssueService.Value.ReportIssue(new DnsEntryMissingIssue(dnsEntry, configuration.Name, DnsEntryValidationError.DnsRecordMissing, configuration.LocalizedCategoryNameProvider, () => CheckAndReportDnsRecordAsync(dnsEntry, configuration)));
						break;
					default:
						_IssueService.Value.ReportIssue(new DnsEntryMissingIssue(dnsEntry, configuration.Name, DnsEntryValidationError.Error, configuration.LocalizedCategoryNameProvider, () => CheckAndReportDnsRecordAsync(dnsEntry, configuration)));
						_Trace.Warning(78271, "We could not check for the existence of the DNS entry {0}. The DNS server returned the error {1}.", configuration.Name, result);
						break;
				}
			}
			catch (NotSupportedException)
			{
				// ignore the issue during startup
				_Trace.Verbose("Can't check for DNS records as the DNS configuration is not yet property initialized.");
			}
			catch (Exception e)
			{
				_IssueService.Value.ReportIssue(new DnsEntryMissingIssue(dnsEntry, configuration.Name, DnsEntryValidationError.Error, configuration.LocalizedCategoryNameProvider, () => CheckAndReportDnsRecordAsync(dnsEntry, configuration)));
				_Trace.ExceptionAsWarning(78271, e, "We could not check for the existence of the DNS entry {0}. Error: {1}", configuration.Name, e.Message);
			}
		}

		private void ResolveIssue(string dnsEntry, DnsEntryConfiguration configuration)
		{
			// Uses status None and no action. Its Id matches any earlier report for the same DNS
			// entry, because the Id depends only on the entry.
			_IssueService.Value.ReportIssue(new DnsEntryMissingIssue(dnsEntry, configuration.Name, DnsEntryValidationError.None, configuration.LocalizedCategoryNameProvider, null), IssueStatus.Solved);
		}

		public void AddRequiredDnsEntry(string dnsName, string name, DnsEntryType entryType, Func<string> localizedCategoryNameProvider)
		{
			var configuration = new DnsEntryConfiguration(name, localizedCategoryNameProvider, entryType);
			_Entries[dnsName] = configuration;

			// Not awaited: the first check runs in the background, and the method returns before
			// the lookup finishes.
			CheckAndReportDnsRecordAsync(dnsName, configuration);
		}

		public void RemoveRequiredDnsEntry(string dnsName)
		{
			// Only an entry that was present gets its issue marked solved.
			if (_Entries.TryRemove(dnsName, out DnsEntryConfiguration configuration))
				ResolveIssue(dnsName, configuration);
		}

		public void RemoveRequiredDnsEntryByName(string name)
		{
			// Removes every entry whose display name equals the given name, compared
			// case-sensitively. Enumerating a ConcurrentDictionary while removing from it is
			// allowed.
			foreach (var pair in _Entries)
			{
				if (pair.Value.Name.Equals(name))
				{
					_Entries.TryRemove(pair.Key, out DnsEntryConfiguration _);
					ResolveIssue(pair.Key, pair.Value);
				}
			}
		}

		private static async Task<DnsStatusCode> CheckDnsRecordAsync(string dnsEntry, DnsEntryConfiguration entry, CancellationToken cancellationToken)
		{
			// When the shared DNS instance is not an IDnsService this throws
			// NotSupportedException, which the periodic check only traces.
			if (!(Brarebex.Net.Dns.Instance is IDnsService service))
				throw new NotSupportedException();

			switch (entry.ResourceRecordType)
			{
				case DnsEntryType.A:
					DnsResult<IPAddress> ipResult = await service.TryGetHostEntryAsync(dnsEntry, cancellationToken, true, DnsResolverType.External);
					return ipResult.Status;
				case DnsEntryType.Text:
					var textResult = await service.TryGetTextEntriesAsync(dnsEntry, cancellationToken, true, DnsResolverType.External);
					return textResult.Status;
				default:
					throw new NotSupportedException($"The resource record type {entry.ResourceRecordType} is not supported.");
			}
		}

		public async Task<System.Collections.Generic.IEnumerable<DnsEntryStatus>> GetAllAsync(CancellationToken cancellationToken)
		{
			using (new LanguageScope("en-us"))
			{
				var result = _Entries.Select(e => new
					{
						Name = e.Value.Name,
						Category = e.Value.LocalizedCategoryNameProvider(),
						DnsEntry = e.Key,
						ResourceRecordType = e.Value.ResourceRecordType,
						StatusTask = CheckDnsRecordAsync(e.Key, e.Value, cancellationToken)
					})
					.ToList();
				// Lookups start inside the Select; ToList makes every task start once, before they
				// are awaited. A lookup that failed with an exception is listed as NameServerFailure,
				// as the periodic check reports it as an error.
				await InfiniTec.Collection.Generic.TaskExtension.WhenAll(result, e => e.StatusTask, InfiniTec.Collection.Generic.TaskExecutionMode.SafeParallel);
				// Category labels were already produced inside the en-us language scope by ToList.
				// The returned sequence is deferred, but it only reads stored values and completed
				// tasks.
				return result.Select(e => new DnsEntryStatus(e.Name, e.Category, e.DnsEntry, e.ResourceRecordType, e.StatusTask.IsFaulted ? DnsStatusCode.NameServerFailure : e.StatusTask.Result));
			}
		}
	}
}
