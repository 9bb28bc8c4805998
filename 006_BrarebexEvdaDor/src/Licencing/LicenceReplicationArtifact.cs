using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Licencing
{
    /// <summary>
    /// The licence document with the signature of its last online check, replicated to the gateway and
    /// web portal roles.
    /// </summary>
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.WebPortal)]
    public class LicenceReplicationArtifact : ReplicationArtifact
    {
        public LicenceReplicationArtifact(string licence, long? licenseSignedOn, byte[] licenseSignature)
        {
            Licence = licence;
            LicenseSignedOn = licenseSignedOn;
            LicenseSignature = licenseSignature;
        }

        public string Licence { get; }

        /// <summary>
        /// Gets the time of the online check in UTC ticks; null if there was none.
        /// </summary>
        public long? LicenseSignedOn { get; }

        public byte[] LicenseSignature { get; }
    }
}
