using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// The full list of the web portal roles a portal talks to, sent to the web portal roles.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    public class IntraWebRoleConnectionsReplicationArtefact : ReplicationArtifact
    {
        public IntraWebRoleConnectionsReplicationArtefact(IEnumerable<IntraWebRoleConnection> roles)
        {
            Roles = roles.MaterializeIfRequired();
        }

        public IEnumerable<IntraWebRoleConnection> Roles { get; }
    }

    /// <summary>
    /// One web portal role: where it is reached and the certificate it must present.
    /// </summary>
    [Serializable]
    public class IntraWebRoleConnection
    {
        public Uri Address { get; set; }

        public string ExpectedServerCertificateThumbprint { get; set; }
    }
}
