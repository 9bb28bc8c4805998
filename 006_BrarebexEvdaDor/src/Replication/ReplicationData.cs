using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The artifacts of one type that a subscriber receives.
	/// </summary>
	public class ReplicationData<T>
		where T : ReplicationArtifact
	{
		public ReplicationData(IEnumerable<ArtifactInfo<T>> artefacts, IReplicationService replicationService, string hostKey = null)
		{
			Artefacts = artefacts?.ToArray() ?? throw new ArgumentNullException(nameof(artefacts));
			ReplicationService = replicationService;
			HostKey = hostKey;
		}

		public IReadOnlyList<ArtifactInfo<T>> Artefacts { get; }

		public IReplicationService ReplicationService { get; }

		/// <summary>
		/// Gets the key of the host the artifacts came from, or <c>null</c> if it is not a configured partner.
		/// </summary>
		public string HostKey { get; }

		/// <summary>
		/// Replicates an artifact (an answer or a request passed on) through the replication service.
		/// </summary>
		public void Replicate(ReplicationArtifact artifact)
		{
			ReplicationService.Replicate(artifact);
		}

		/// <summary>
		/// Replicates further artifacts through the service the data came from.
		/// </summary>
		public void Replicate(IEnumerable<ReplicationArtifact> artifacts)
		{
			ReplicationService.Replicate(artifacts);
		}
	}

	/// <summary>
	/// A received artifact with its id and the key of the gateway role that sent it.
	/// </summary>
	public class ArtifactInfo<T>
		where T : ReplicationArtifact
	{
		public ArtifactInfo(Guid id, T artifact, string gatewayRoleKey)
		{
			Id = id;
			Artifact = artifact;
			GatewayRoleKey = gatewayRoleKey;
		}

		public Guid Id { get; }

		public T Artifact { get; }

		public string GatewayRoleKey { get; }
	}
}
