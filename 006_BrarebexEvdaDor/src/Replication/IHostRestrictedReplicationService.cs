using System.Collections.Generic;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Replicates artifacts to all partners but one host.
	/// </summary>
	public interface IHostRestrictedReplicationService
	{
		/// <summary>
		/// Replicates the artifacts to every partner except the host whose key is
		/// <paramref name="hostToExclude"/>, compared case-insensitively.
		/// </summary>
		void ReplicateExcludeHost<T>(IEnumerable<T> artifacts, string hostToExclude)
			where T : ReplicationArtifact;
	}
}
