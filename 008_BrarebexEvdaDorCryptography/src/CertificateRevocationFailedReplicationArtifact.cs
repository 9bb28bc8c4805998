/*
 * A sealed, serializable subtype of CertificateRequestFailedReplicationArtifact that adds no state
 * of its own.
 */
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    public sealed class CertificateRevocationFailedReplicationArtifact : CertificateRequestFailedReplicationArtifact
    {
        /// <summary>
        /// Passes both arguments to the base unchanged, without checking them for null here.
        /// </summary>
        public CertificateRevocationFailedReplicationArtifact(string subjectDistinguishedName, string message) : base(subjectDistinguishedName, message)
        {
        }
    }
}
