using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Sends replication artifacts to the partner roles and hands received ones to their subscribers.
	/// </summary>
	public interface IReplicationService
	{
		/// <summary>
		/// Raised when a replication partner is announced, so the services can send it their artifacts.
		/// </summary>
		event EventHandler<ReplicationPartnerAddedEventArgs> ReplicationPartnerAdded;

		IReplicationService SubscribeTo<T>(ReplicationDataHandler<T> handler)
			where T : ReplicationArtifact;

		void Replicate<T>(IEnumerable<T> artifacts)
			where T : ReplicationArtifact;

		void Replicate<T>(T artifact)
			where T : ReplicationArtifact;

		void ReplicateSync<T>(IEnumerable<T> artifacts)
			where T : ReplicationArtifact;
	}
}
