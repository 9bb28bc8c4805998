using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Asks the web portal roles to send their Web Portal configuration.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class RequestPortalConfigurationUpdateReplicationArtifact : ReplicationArtifact
    {
    }
}
