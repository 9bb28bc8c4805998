using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// Carries all text message provider profiles to the other servers, which replace theirs with them.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDor)]
	public sealed class TextMessageProvidersReplicationArtifact : ReplicationArtifact
	{
		/// <summary>
		/// Creates the artifact with the profiles.
		/// </summary>
		public TextMessageProvidersReplicationArtifact(IEnumerable<TextMessageProviderConfiguration> providers)
		{
			Providers = providers?.ToList() ?? throw new ArgumentNullException(nameof(providers));
		}

		/// <summary>
		/// Gets the profiles.
		/// </summary>
		public IList<TextMessageProviderConfiguration> Providers { get; }
	}
}
