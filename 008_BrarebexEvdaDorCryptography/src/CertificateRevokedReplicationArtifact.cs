using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Only the subject distinguished name is replicated. Receivers identify the revoked
    /// certificate by that name alone.
    /// </summary>
    [Serializable]
    public sealed class CertificateRevokedReplicationArtifact : CertificateOperationReplicationArtifact
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateRevokedReplicationArtifact"/> class.
        /// </summary>
        /// <param name="subjectDistinguishedName">The subject distinguished name of the certificate which is revoked.</param>
        public CertificateRevokedReplicationArtifact(string subjectDistinguishedName) : base(subjectDistinguishedName)
        {
        }
    }
}
