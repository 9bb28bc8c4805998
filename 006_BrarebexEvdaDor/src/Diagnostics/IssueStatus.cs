namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The status an issue is reported with.
	/// </summary>
	public enum IssueStatus
	{
		Pending,
		Active,
		Confirmed,
		ValidationFailed,
		Unhealthy,
		Healthy,
		Resolved,
		Solved,
		Removed
	}
}
