/*
 * Asks the AntiSpam and MailDelivery roles to replicate the Windows certificate with the given
 * thumbprint, and says whether its private key is needed. The request is sent at high replication
 * priority.
 */
namespace Brarebex.EvdaDor.Replication
{
    [System.Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.AntiSpam | ReplicationTargetRoles.MailDelivery, ReplicationPriority = ReplicationPriority.High)]
    public class ReplicateWindowsCertificateRequestReplicationArtifact : ReplicationArtifact
    {
        public string Thumbprint { get; private set; }

        public bool IsPrivateKeyRequired { get; private set; }

        public ReplicateWindowsCertificateRequestReplicationArtifact(string thumbprint, bool isPrivateKeyRequired)
        {
            Thumbprint = thumbprint;
            IsPrivateKeyRequired = isPrivateKeyRequired;
        }
    }
}
