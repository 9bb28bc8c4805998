using System;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Asks the receiving role to send all its artifacts to the sender again.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.Intranet, ReplicationPriority = ReplicationPriority.High)]
	public sealed class ResynchronizeServerArtifact : ReplicationArtifact
	{
	}
}
