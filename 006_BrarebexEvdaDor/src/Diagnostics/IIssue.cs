namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Receives the text of an issue: a composite format string and its arguments.
	/// </summary>
	public delegate void FormatAction(string format, params object[] args);

	/// <summary>
	/// A condition of the system that is shown to the administrator until it is resolved.
	/// </summary>
	public interface IIssue
	{
		Severity Severity { get; }

		/// <summary>
		/// Gets the id of the issue. Issues with the same id are one issue.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets the claim resource a user needs to see the issue.
		/// </summary>
		string ClaimResource { get; }

		void Format(FormatAction formatAction);
	}

	/// <summary>
	/// An issue the administrator can act upon.
	/// </summary>
	public interface IActionableIssue : IIssue
	{
		string ActionName { get; }

		bool CanExecute();

		void Execute();
	}
}
