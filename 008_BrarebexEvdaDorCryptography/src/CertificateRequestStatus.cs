/*
 * Snapshot of a certificate request's subject, request type, enrollment status and optional
 * certificate; all properties are read-only except the subject name, which has a public setter.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
    public sealed class CertificateRequestStatus
    {
        public CertificateRequestStatus(string subjectDistinguishedName, CertificateRequestType requestType, CertificateEnrollmentStatus status, X509Certificate2 certificate)
        {
            // Null or empty subject names throw ArgumentNullException; the certificate may be null
            // and is stored without a check.
            if (string.IsNullOrEmpty(subjectDistinguishedName))
            {
                throw new ArgumentNullException(nameof(subjectDistinguishedName));
            }

            SubjectDistinguishedName = subjectDistinguishedName;
            Status = status;
            Certificate = certificate;
            RequestType = requestType;
        }

        public CertificateEnrollmentStatus Status { get; }

        public X509Certificate2 Certificate { get; }

        public CertificateRequestType RequestType { get; }

        public string SubjectDistinguishedName { get; set; }
    }
}
