/*
 * Carries no data, so the type itself is the message, replicated at high priority to
 * infrastructure components, client proxies and management consoles.
 */
using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.InfrastructureComponent | ReplicationTargetRoles.ClientProxy | ReplicationTargetRoles.ManagementConsole, ReplicationPriority = ReplicationPriority.High)]
    public class ClearLocalUserReplicationArtifact : ReplicationArtifact
    {
    }
}
