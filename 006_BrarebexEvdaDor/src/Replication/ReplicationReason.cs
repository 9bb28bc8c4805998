namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Why a replication partner is announced to the services.
	/// </summary>
	public enum ReplicationReason
	{
		/// <summary>
		/// The partner was added to the configuration.
		/// </summary>
		Addition,

		/// <summary>
		/// A partner that was known before has joined again.
		/// </summary>
		Rejoined,

		/// <summary>
		/// A resynchronization of the partner was requested.
		/// </summary>
		RequestedResynchronization
	}
}
