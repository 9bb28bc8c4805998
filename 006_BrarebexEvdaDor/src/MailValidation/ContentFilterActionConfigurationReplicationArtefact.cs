using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// All content filter actions, sent to the server roles whenever they change; the receiver
	/// replaces its own with them.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.Server)]
	public sealed class ContentFilterActionConfigurationReplicationArtefact : ReplicationArtifact
	{
		public ContentFilterActionConfigurationReplicationArtefact(IEnumerable<ContentFilterAction> contentFilterActions)
		{
			ContentFilterActions = contentFilterActions?.ToList() ?? throw new ArgumentNullException(nameof(contentFilterActions));
		}

		public IReadOnlyList<ContentFilterAction> ContentFilterActions { get; }
	}
}
