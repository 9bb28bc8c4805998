/*
 * Replication artifact for a failed certificate issue that adds the public key bytes to the
 * subject name and non-empty message that the base class checks.
 */
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    public sealed class CertificateIssueFailedReplicationArtifact : CertificateRequestFailedReplicationArtifact
    {
        public byte[] PublicKey { get; }

        public CertificateIssueFailedReplicationArtifact(string subjectDistinguishedName, byte[] publicKey, string message) : base(subjectDistinguishedName, message)
        {
            PublicKey = publicKey;
        }
    }
}
