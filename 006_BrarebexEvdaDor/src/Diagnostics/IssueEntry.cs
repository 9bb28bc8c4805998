using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// An issue as the <see cref="IIssueService"/> keeps it: with its status and the time it was reported.
	/// </summary>
	public sealed class IssueEntry
	{
		public IssueEntry(IIssue issue, IssueStatus status)
		{
			Issue = issue ?? throw new ArgumentNullException(nameof(issue));
			Status = status;
			ReportedOn = DateTime.Now;
		}

		public IIssue Issue { get; }

		public IssueStatus Status { get; }

		public DateTime ReportedOn { get; }
	}
}
