using JetBrains.Annotations;
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a certificate enrollment request to be sent to GlobalSign.
    /// </summary>
    [Serializable]
    public sealed class GlobalSignCertificateEnrollmentRequest : CertificateEnrollmentRequest
    {
        /// <summary>
        /// Contains the signed DER encoded PKCS#10 certificate request.
        /// </summary>
        public byte[] SignedCertificateRequest { get; }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="GlobalSignCertificateEnrollmentRequest"/> class.
        /// </summary>
        public GlobalSignCertificateEnrollmentRequest(Guid providerId, [NotNull] string subjectDistinguishedName, [NotNull] byte[] signedCertificateRequest)
            : base(providerId, subjectDistinguishedName)
        {
            SignedCertificateRequest = signedCertificateRequest;
        }

        /// <inheritdoc />
        protected internal override string TypeName => "globalSign";
    }
}
