using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using InfiniTec.Collection.Generic;
using InfiniTec.Threading;
using JetBrains.Annotations;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// This class collects and manages system issues.
	/// </summary>
	[UsedImplicitly]
    public sealed class IssueService : IIssueService
	{
		/// <summary>
		/// Guards every read and write of _Issues; the collection is touched both by callers and by
		/// the recurring purge callback.
		/// </summary>
		private readonly object _IssueLock = new object();
	    private readonly HashSet<string> _IssuesToIgnore;
		/// <summary>
		/// Keyed by issue id ignoring case, so ids differing only in case count as the same issue.
		/// </summary>
		private readonly KeyedCollection<string, IssueEntry> _Issues = new KeyedCollection<string, IssueEntry>(entry => entry.Issue.Id, StringComparer.OrdinalIgnoreCase);

	    /// <summary>
		/// Creates a new instance of the <see cref="IssueService"/> class.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		public IssueService(IConfigurationManager configurationManager)
		{
			// Resolved issues stay visible for a while and are swept every two minutes; see
			// PurgeOldIssues.
			Dispatcher.RegisterRecurringCallback(TimeSpan.FromMinutes(2), PurgeOldIssues);

			// read issue to ignore list
			IssueServiceConfigurationSection configurationSection = IssueServiceConfigurationSection.Open(configurationManager) ??
																	IssueServiceConfigurationSection.Create(configurationManager);
		    // Ignored ids only block new Pending reports; an issue already tracked is still
		    // updated or removed.
		    _IssuesToIgnore = configurationSection.IssuesToIgnore.Select(e => e.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns all reported issues.
		/// </summary>
		/// <returns>The collection of issues.</returns>
		public IEnumerable<IssueEntry> GetIssues()
		{
			lock (_IssueLock)
			{
				// Returns a snapshot so callers can enumerate without holding the lock.
				return _Issues.ToArray();
			}
		}

		/// <summary>
		/// Reports an issue to the statistic service.
		/// </summary>
		/// <param name="issue">The issue that should be reported.</param>
		/// <param name="status">The status of the issue. Set this to <see cref="IssueStatus.Resolved"/> if the issue has been resolved.</param>
		/// <returns><c>true</c> if the issue has been added or updated, <c>false</c> otherwise.</returns>
		public bool ReportIssue(IIssue issue, IssueStatus status)
		{
			if (issue == null)
			{
				throw new ArgumentNullException(nameof(issue));
			}

			lock (_IssueLock)
			{
				if (_Issues.TryGetItem(issue.Id, out IssueEntry existingIssue))
				{
					// An identical report with the same status is a no-op, so repeated reports do
					// not count as changes.
					if (existingIssue.Status == status && existingIssue.Issue.Equals(issue))
					{
						return false;
					}

					_Issues.Remove(existingIssue);
					// Removed drops the entry for good; any other status replaces it with a fresh
					// entry.
					if (status != IssueStatus.Removed)
					{
						_Issues.Add(new IssueEntry(issue, status));
						return true;
					}
				}
				else if (status == IssueStatus.Pending)
				{
				    if (!_IssuesToIgnore.Contains(issue.Id))
				    {
				        // An unknown issue is only recorded when it arrives as Pending; a Resolved
				        // or Removed report for an unknown id is ignored.
				        _Issues.Add(new IssueEntry(issue, status));
				        return true;
				    }
				}
			}

			return false;
		}

		/// <summary>
		/// Performs an action on an issue.
		/// </summary>
		/// <param name="id">The issue id.</param>
		/// <exception cref="ArgumentException"><paramref name="id"/> cannot be found in the collection or the identified issue is not actionable.</exception>
		public void PerformActionOnIssue(string id)
		{
			lock (_IssueLock)
			{
				if (_Issues.TryGetItem(id, out IssueEntry issue) == false)
				{
					throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "An issue with the id {0} could not be found.", id), nameof(id));
				}

				IActionableIssue actionableIssue = issue.Issue as IActionableIssue;
				if (actionableIssue == null)
				{
					throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The issue with the id {0} is not actionable.", id), nameof(id));
				}

				// Runs while holding the issue lock, so Execute must not report issues from
				// another thread and wait on them.
				actionableIssue.Execute();
			}
		}

		private bool PurgeOldIssues()
		{
			lock (_IssueLock)
			{
				// Materialised with ToArray before removing, since removing while enumerating
				// _Issues would break the enumeration. Example: resolved 16 minutes ago is purged,
				// 14 minutes ago is kept.
				_Issues.Where(entry => entry.Status == IssueStatus.Resolved && DateTime.Now - entry.ReportedOn > TimeSpan.FromMinutes(15)).ToArray().Foreach(issue => _Issues.Remove(issue));
			}

			// Returning true keeps the recurring callback registered.
			return true;
		}
	}
}
