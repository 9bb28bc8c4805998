using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The replication of a server role: takes the artifacts its partner sends, hands out the
	/// artifacts waiting for the partner and forgets those the partner has confirmed.
	/// </summary>
	public interface IServerReplicationService
	{
		/// <summary>
		/// Hands received artifacts to their subscribers and returns the ids of those processed.
		/// </summary>
		IEnumerable<Guid> ProcessArtifacts(IEnumerable<TransportableArtefact> artifacts);

		/// <summary>
		/// Gets at most <paramref name="numberOfArtifactsToRetrieve"/> artifacts waiting for the partner.
		/// </summary>
		IEnumerable<TransportableArtefact> GetPendingArtifacts(int numberOfArtifactsToRetrieve);

		/// <summary>
		/// Removes the artifacts the partner has received.
		/// </summary>
		void ConfirmArtifactRetrieval(IEnumerable<Guid> artifactIds);

		/// <summary>
		/// Announces a replication partner to the services.
		/// </summary>
		void NewReplicationPartnerHasBeenAdded(ReplicationReason reason);
	}
}
