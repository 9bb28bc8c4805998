/*
 * Replication message carrying the configured owned domains, sent at high priority to the same
 * three target roles as the other artifact.
 */
using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.InfrastructureComponent | ReplicationTargetRoles.ClientProxy | ReplicationTargetRoles.ManagementConsole, ReplicationPriority = ReplicationPriority.High)]
    public sealed class OwnedDomainsReplicationArtifact : ReplicationArtifact
    {
        public IEnumerable<OwnedDomainConfiguration> OwnedDomains { get; private set; }

        /// <summary>
        /// ownedDomains must not be null, and OwnedDomains returns what Execute gives back for it.
        /// </summary>
        public OwnedDomainsReplicationArtifact([NotNull] System.Collections.Generic.IEnumerable<OwnedDomainConfiguration> ownedDomains)
        {
            OwnedDomains = ownedDomains.Execute();
        }
    }
}
