using JetBrains.Annotations;
using Brarebex.Net;
using System;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a certificate revocation request to be sent to GlobalSign.
    /// </summary>
    public class GlobalSignCertificateRevocationRequest : CertificateRevocationRequest
    {
        /// <summary>
        /// Initializes a new instance of the <seealso cref="GlobalSignCertificateRevocationRequest"/> class.
        /// </summary>
        public GlobalSignCertificateRevocationRequest(string subjectDistinguishedName, string serialNumber, DateTime issued, [NotNull] EmailAddress mailAddress)
            : base(subjectDistinguishedName)
        {
            // The serial number, issue date and account email are all needed together to identify
            // the certificate for revocation.
            SerialNumber = serialNumber;
            Issued = issued;
            // The mail address is stored without a null check, even though it carries the NotNull
            // annotation.
            MailAddress = mailAddress;
        }

        /// <summary>
        /// Gets a value indicating the serial number (id) certificate
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// Gets a value indicating the issue date of the certificate
        /// </summary>
        public DateTime Issued { get; }

        /// <inheritdoc />
        protected internal override string TypeName => "globalSign";

        /// <summary>
        /// Gets the email address of the account holder of the GlobalSign ART Partner Account.
        /// </summary>
        public EmailAddress MailAddress { get; }



    }
}
