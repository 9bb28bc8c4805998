namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The kind of a <see cref="ServerReplicationIssue"/>.
	/// </summary>
	public enum ServerReplicationIssueType
	{
		/// <summary>
		/// The backlog of artifacts in the replication database is checked.
		/// </summary>
		Backlog,

		/// <summary>
		/// The replication database cannot be reached.
		/// </summary>
		DatabaseNotAccessible,

		/// <summary>
		/// Checking the replication failed with an exception.
		/// </summary>
		Exception
	}
}
