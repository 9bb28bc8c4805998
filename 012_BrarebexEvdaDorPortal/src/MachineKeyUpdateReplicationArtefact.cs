using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Tells the management service whether the machine key of a web role is the one derived from the installation's
    /// encryption password; the key itself is not sent.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.ManagementService)]
    public class MachineKeyUpdateReplicationArtefact : ReplicationArtifact
    {
        /// <summary>
        /// Gets whether the role's decryption key matches the derived key.
        /// </summary>
        public bool IsMachineKeyMatching { get; }

        public MachineKeyUpdateReplicationArtefact(bool isMachineKeyMatching)
        {
            IsMachineKeyMatching = isMachineKeyMatching;
        }
    }
}
