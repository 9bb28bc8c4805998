using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// Asks the other servers to replicate their text message provider profiles.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDor)]
	public sealed class RequestTextMessageProviderReplicationArtifact : ReplicationArtifact
	{
	}
}
