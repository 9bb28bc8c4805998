/*
 * Enrollment request tagged with the type name "dfn" that carries a signed certificate request as
 * bytes, in addition to the provider id and subject name.
 */
using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    public class DfnCertificateEnrollmentRequest : CertificateEnrollmentRequest
    {
        protected internal override string TypeName => "dfn";
        public byte[] SignedCertificateRequest { get; }

        public DfnCertificateEnrollmentRequest(Guid providerId, string subjectDistinguishedName, [NotNull] byte[] signedCertificateRequest) : base(providerId, subjectDistinguishedName)
        {
            // Null request bytes throw; an empty array is accepted.
            SignedCertificateRequest = signedCertificateRequest ?? throw new ArgumentNullException(nameof(signedCertificateRequest));
        }
    }
}
