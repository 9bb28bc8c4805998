using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// The content filter sets and the subject prefixes of filtered mails, sent to the server roles
	/// whenever they change; the receiver replaces its own with them.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.Server)]
	public sealed class ContentFilterConfigurationReplicationArtefact : ReplicationArtifact
	{
		public ContentFilterConfigurationReplicationArtefact(IEnumerable<ContentFilterSet> contentFilters, string prefixForInboundMails, string prefixForOutboundMails)
		{
			ContentFilters = contentFilters?.ToList() ?? throw new ArgumentNullException(nameof(contentFilters));
			PrefixForInboundMails = prefixForInboundMails;
			PrefixForOutboundMails = prefixForOutboundMails;
		}

		public IReadOnlyList<ContentFilterSet> ContentFilters { get; }

		public string PrefixForInboundMails { get; }

		public string PrefixForOutboundMails { get; }
	}
}
