namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The queue an artifact waits in before it is written to the replication database. The
	/// queues are emptied in the order of their values: an artifact of a lower value is written
	/// first. The value is stored with the artifact.
	/// </summary>
	public enum ReplicationPriority
	{
		High = 1,
		Normal = 2,
		Low = 3,
		VeryLow = 4,

		/// <summary>
		/// Artifacts the infrastructure needs only after all others.
		/// </summary>
		InfrastructureOnly = 5,

		/// <summary>
		/// Artifacts that trigger an action on the target at once; they share the queue of <see cref="High"/>.
		/// </summary>
		ImmediateAction = High,

		/// <summary>
		/// Artifacts that are the primary result of a job; they share the queue of <see cref="High"/>.
		/// </summary>
		Primary = High,

		/// <summary>
		/// Artifacts that may wait for all others; they share the queue of <see cref="VeryLow"/>.
		/// </summary>
		Lowest = VeryLow
	}
}
