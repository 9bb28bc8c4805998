namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The status an issue is reported with. The issue service records a new issue when it is
	/// reported as pending, keeps a resolved one for a while and drops a removed one; the other
	/// names are the words the reporting services use for the same states.
	/// </summary>
	public enum IssueStatus
	{
		Pending,
		Resolved,
		Removed,
		Confirmed = Pending,
		ValidationFailed = Pending,
		Unhealthy = Pending,
		Healthy = Resolved,
		Solved = Resolved,
		Active = Resolved
	}
}
