using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a certificate revocation request to be sent to D-Trust.
    /// </summary>
    public class DTrustCertificateRevocationRequest : CertificateRevocationRequest
    {
        /// <summary>
        /// Initializes a new instance of the <seealso cref="DTrustCertificateRevocationRequest"/> class.
        /// </summary>
        public DTrustCertificateRevocationRequest(string subjectDistinguishedName, string certificateThumbprint)
            : base(subjectDistinguishedName)
        {
            // The thumbprint is stored as given; its casing and format are not normalised here, so
            // callers must pass the form the provider expects.
            CertificateThumbprint = certificateThumbprint;
        }

        /// <summary>
        /// Gets the thumbprint of the certificate to revoke.
        /// </summary>
        public string CertificateThumbprint { get; }

        /// <inheritdoc />
        protected internal override string TypeName => "dTrust";
    }
}
