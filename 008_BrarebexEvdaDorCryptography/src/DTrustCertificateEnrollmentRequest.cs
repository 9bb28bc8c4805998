using JetBrains.Annotations;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a certificate enrollment request to be sent to D-Trust.
    /// </summary>
    [Serializable]
    public sealed class DTrustCertificateEnrollmentRequest : CertificateEnrollmentRequest
    {
        /// <summary>
        /// Contains the signed DER encoded PKCS#10 certificate request.
        /// </summary>
        public byte[] SignedCertificateRequest { get; }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="DTrustCertificateEnrollmentRequest"/> class.
        /// </summary>
        public DTrustCertificateEnrollmentRequest(Guid providerId, [NotNull] string subjectDistinguishedName, [NotNull] byte[] signedCertificateRequest)
            : base(providerId, subjectDistinguishedName)
        {
            // The byte array is kept by reference and is not copied or checked for null, despite
            // the NotNull annotation.
            SignedCertificateRequest = signedCertificateRequest;
        }

        /// <inheritdoc />
        protected internal override string TypeName => "dTrust";
    }
}
