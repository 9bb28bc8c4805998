/*
 * Carries changes to the web portal role's local mail addresses as two sets of long values, one
 * added and one removed. It also says whether they form an incremental update.
 */
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Replication
{
    /// <summary>
    /// Replication artefact that updates the local addresses on the web portal role.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
    [UsedImplicitly]
    public class WebPortalLocalAddressUpdateReplicationArtefact : ReplicationArtifact
    {
        public IEnumerable<long> RemovedMailAddresses { get; }

        public IEnumerable<long> AddedMailAddresses { get; }

        public bool IsIncrementalUpdate { get; }

        public WebPortalLocalAddressUpdateReplicationArtefact(IEnumerable<long> addedMailAddresses, IEnumerable<long> removedMailAddresses, bool isIncrementalUpdate)
        {
            IsIncrementalUpdate = isIncrementalUpdate;
            // Both sequences are materialized in the constructor, so the artefact holds fixed sets
            // instead of deferred queries.
            RemovedMailAddresses = removedMailAddresses.MaterializeIfRequired();
            AddedMailAddresses = addedMailAddresses.MaterializeIfRequired();
        }
    }
}
