using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Represents a replication artifact requesting updated disclaimer rules.
	/// </summary>
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.Intranet,
		ReplicationPriority = ReplicationPriority.Low)]
	public class QueryDisclaimerRuleUpdateReplicationArtefact : ReplicationArtifact
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QueryDisclaimerRuleUpdateReplicationArtefact"/> class.
		/// </summary>
		/// <param name="hash">The hash value of the current disclaimer rule set.</param>
		public QueryDisclaimerRuleUpdateReplicationArtefact(long? hash = null)
		{
			// A null hash is allowed and is the default.
			Hash = hash;
		}

		/// <summary>
		/// Gets the hash value of the current disclaimer rule set.
		/// </summary>
		public long? Hash { get; }
	}
}
