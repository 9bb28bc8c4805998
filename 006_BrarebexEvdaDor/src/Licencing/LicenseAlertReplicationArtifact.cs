/*
 * Immutable replication artifact that carries whether online license verification is required and
 * the date of the last verification; its attribute targets the management service role.
 */
using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Licencing
{
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.ManagementService)]
    public class LicenseAlertReplicationArtifact : ReplicationArtifact
    {
        public bool IsOnlineVerificationRequired { get; }
        public DateTime? LastOnlineVerificationDate { get; }

        public LicenseAlertReplicationArtifact(bool isOnlineVerificationRequired, DateTime? lastOnlineVerificationDate)
        {
            IsOnlineVerificationRequired = isOnlineVerificationRequired;
            LastOnlineVerificationDate = lastOnlineVerificationDate;
        }
    }
}
