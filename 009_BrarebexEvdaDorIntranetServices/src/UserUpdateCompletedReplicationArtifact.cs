/*
 * Declares a memberless, serializable replication artifact sent to the intranet target role at
 * high replication priority.
 */
using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.Intranet, ReplicationPriority = ReplicationPriority.High)]
    public sealed class UserUpdateCompletedReplicationArtifact : ReplicationArtifact
    {
    }
}
