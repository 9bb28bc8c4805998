/*
 * Replication artifact that records a failed certificate request with a required message; the base
 * class checks the subject name first.
 */
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    public class CertificateRequestFailedReplicationArtifact : CertificateOperationReplicationArtifact
    {
        public string Message { get; }

        public CertificateRequestFailedReplicationArtifact(string subjectDistinguishedName, string message)
            : base(subjectDistinguishedName)
        {
            // Null and empty messages both throw ArgumentNullException.
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException(nameof(message));
            }

            Message = message;
        }
    }
}
