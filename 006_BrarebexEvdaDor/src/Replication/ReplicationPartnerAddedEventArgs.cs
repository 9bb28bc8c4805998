using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Tells the services that a replication partner was announced, and lets them send it the
	/// artifacts it needs.
	/// </summary>
	public class ReplicationPartnerAddedEventArgs : EventArgs
	{
		private readonly Action<IEnumerable<ReplicationArtifact>, bool> _Replicate;
		private readonly Action<IEnumerable<ReplicationArtifact>, IEnumerable<string>> _ReplicateTo;

		/// <param name="replicate">Replicates artifacts to the partners; the flag asks for a synchronous replication.</param>
		/// <param name="replicateTo">Replicates artifacts to the hosts with the given keys.</param>
		/// <param name="reason">Why the partner was announced.</param>
		public ReplicationPartnerAddedEventArgs([NotNull] Action<IEnumerable<ReplicationArtifact>, bool> replicate,
		                                        [NotNull] Action<IEnumerable<ReplicationArtifact>, IEnumerable<string>> replicateTo,
		                                        ReplicationReason reason)
		{
			_Replicate = replicate ?? throw new ArgumentNullException(nameof(replicate));
			_ReplicateTo = replicateTo ?? throw new ArgumentNullException(nameof(replicateTo));
			Reason = reason;
		}

		/// <summary>
		/// Gets why the partner was announced.
		/// </summary>
		public ReplicationReason Reason { get; }

		/// <summary>
		/// Replicates one artifact.
		/// </summary>
		public void Replicate([NotNull] ReplicationArtifact artifact)
		{
			Replicate(artifact.AsEnumerable());
		}

		/// <summary>
		/// Replicates artifacts of one type.
		/// </summary>
		public void Replicate([NotNull] IEnumerable<ReplicationArtifact> artifacts)
		{
			_Replicate(artifacts, false);
		}

		/// <summary>
		/// Replicates artifacts to the hosts with the given keys.
		/// </summary>
		public void ReplicateTo([NotNull] IEnumerable<ReplicationArtifact> artifacts, [NotNull] IEnumerable<string> hostKeys)
		{
			_ReplicateTo(artifacts, hostKeys);
		}
	}
}
