/*
 * Abstract provider message for certificate enrollment that adds a provider Guid to the subject
 * name held by the base class; the KnownType attributes let data contract serialization recognise
 * the three listed subclasses.
 */
using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    [KnownType(typeof(SwissSignCertificateEnrollmentRequest))]
    [KnownType(typeof(DigiCertCertificateEnrollmentRequest))]
    [KnownType(typeof(DTrustCertificateEnrollmentRequest))]
    public abstract class CertificateEnrollmentRequest : CertificateProviderMessage
    {
        public Guid ProviderId { get; }

        protected CertificateEnrollmentRequest(Guid providerId, string subjectDistinguishedName) : base(subjectDistinguishedName)
        {
            ProviderId = providerId;
        }
    }
}
