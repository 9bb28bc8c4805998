using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.UserManagement
{
    /// <summary>
    /// The local users a web portal holds, sent to the intranet role so it can send what differs.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.IntranetRole)]
    public class UserAlignmentReplicationArtefact : ReplicationArtifact
    {
        public UserAlignmentReplicationArtefact(IEnumerable<UserAlignmentInfo> users)
        {
            Users = users.MaterializeIfRequired();
        }

        public IEnumerable<UserAlignmentInfo> Users { get; }
    }
}
