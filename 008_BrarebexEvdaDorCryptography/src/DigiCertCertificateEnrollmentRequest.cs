using JetBrains.Annotations;
using Newtonsoft.Json;
using Brarebex.Net;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a certificate enrollment request to be sent to DigiCert.
    /// </summary>
    [Serializable]
    public sealed class DigiCertCertificateEnrollmentRequest : CertificateEnrollmentRequest
    {
        /// <summary>
        /// Contains the signed DER encoded PKCS#10 certificate request.
        /// </summary>
        public byte[] SignedCertificateRequest { get; }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="DigiCertCertificateEnrollmentRequest"/> class.
        /// </summary>
        public DigiCertCertificateEnrollmentRequest(Guid providerId, EmailAddress emailAddress, string commonName, [NotNull] string subjectDistinguishedName, [NotNull] byte[] signedCertificateRequest)
            : base(providerId, subjectDistinguishedName)
        {
            // The email address and common name are stored unchecked and may be null; only the
            // distinguished name and the signed request carry NotNull annotations, and nothing
            // here enforces them at runtime.
            EmailAddress = emailAddress;
            CommonName = commonName;
            // The byte array is stored by reference, so a caller that changes the array afterwards
            // also changes the request that is sent.
            SignedCertificateRequest = signedCertificateRequest;
        }

        /// <inheritdoc />
        protected internal override string TypeName => "digiCert";

        /// <summary>
        /// Gets the common name of the subject.
        /// </summary>
        public string CommonName { get; }

        /// <summary>
        /// Gets the email address of the requester.
        /// </summary>
        public EmailAddress EmailAddress { get; }
    }
}
