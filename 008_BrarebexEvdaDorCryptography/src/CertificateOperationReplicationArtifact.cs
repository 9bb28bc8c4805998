using System;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Base class for all artifacts used in the certifcate replication operations.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.Management | ReplicationTargetRoles.Gateway)]
    [ReplicateOnlyToBridgeheadGatewayRole]
    public abstract class CertificateOperationReplicationArtifact : ReplicationArtifact
    {
        /// <summary>
        /// Identifies the certificate that the replicated operation refers to.
        /// </summary>
        public string SubjectDistinguishedName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateOperationReplicationArtifact"/> class.
        /// </summary>
        protected CertificateOperationReplicationArtifact(string subjectDistinguishedName)
        {
            // Empty names are rejected the same way as null names, so every artifact carries a
            // non-empty subject. The same ArgumentNullException covers both cases.
            if (string.IsNullOrEmpty(subjectDistinguishedName))
            {
                throw new ArgumentNullException(nameof(subjectDistinguishedName));
            }

            SubjectDistinguishedName = subjectDistinguishedName;
        }
    }
}
