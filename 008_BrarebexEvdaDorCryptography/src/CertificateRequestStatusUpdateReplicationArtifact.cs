/*
 * Replication artifact that carries a status update for a certificate request; the base rejects an
 * empty subject name, while status and error text are stored unchecked, so the error text may be
 * null.
 */
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    public class CertificateRequestStatusUpdateReplicationArtifact : CertificateOperationReplicationArtifact
    {
        public string ErrorText { get; }

        public CertificateOperationStatus Status { get; }

        public CertificateRequestStatusUpdateReplicationArtifact(string subjectDistinguishedName, CertificateOperationStatus status, string errorText) : base(subjectDistinguishedName)
        {
            Status = status;
            ErrorText = errorText;
        }
    }
}
