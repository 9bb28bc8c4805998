using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// The content filter sets of users without settings of their own, sent to the web portal roles.
	/// </summary>
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
	public class DefaultUserSettingsConfigurationReplicationArtefact : ReplicationArtifact
	{
		public DefaultUserSettingsConfigurationReplicationArtefact(string inboundContentFilterSet, string outboundContentFilterSet)
		{
			InboundContentFilterSet = inboundContentFilterSet;
			OutboundContentFilterSet = outboundContentFilterSet;
		}

		public string InboundContentFilterSet { get; }

		public string OutboundContentFilterSet { get; }
	}
}
