using System.Collections.Generic;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Collects and manages system issues.
	/// </summary>
	public interface IIssueService
	{
		IEnumerable<IssueEntry> GetIssues();

		bool ReportIssue(IIssue issue, IssueStatus status = IssueStatus.Pending);

		void PerformActionOnIssue(string id);
	}
}
