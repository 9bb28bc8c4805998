using System;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The base class of the data replicated between the roles. A derived class names its target
	/// roles and priority with a <see cref="ReplicationArtefactConfigurationAttribute"/>; it is
	/// serialized to JSON with its type name, so it needs a constructor the serializer can use.
	/// </summary>
	[Serializable]
	public abstract class ReplicationArtifact
	{
		/// <summary>
		/// Stands for an artifact that could not be deserialized. It is of a type of its own that
		/// no handler subscribes to.
		/// </summary>
		public static readonly ReplicationArtifact Invalid = new InvalidReplicationArtifact();

		[Serializable]
		private sealed class InvalidReplicationArtifact : ReplicationArtifact
		{
		}
	}
}
