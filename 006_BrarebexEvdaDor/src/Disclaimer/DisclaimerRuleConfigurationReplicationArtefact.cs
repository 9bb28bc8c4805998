/*
 * Carries a set of disclaimer rule infos for replication to the EvdaDor role with immediate-action
 * priority. A null sequence throws ArgumentNullException, and the sequence goes through
 * MaterializeIfRequired before it is stored.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using InfiniTec.Collection.Generic;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Disclaimer
{
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDor, ReplicationPriority = ReplicationPriority.ImmediateAction)]
	public class DisclaimerRuleConfigurationReplicationArtefact : ReplicationArtifact
	{
		public IEnumerable<DisclaimerRuleInfo> Rules { get; }

		public DisclaimerRuleConfigurationReplicationArtefact([NotNull] IEnumerable<DisclaimerRuleInfo> rules)
		{
			Rules = (rules ?? throw new ArgumentNullException(nameof(rules))).MaterializeIfRequired();
		}
	}
}
