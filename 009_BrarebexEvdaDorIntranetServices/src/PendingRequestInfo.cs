/*
 * Describes a certificate request: its id, type, subject, status and creation time, its target
 * mail address, whether it is published to OpenKeys, and any failure details.
 */
using System;

using Brarebex.Net;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    public sealed class PendingRequestInfo
    {
        public Guid Id { get; set; }

        public CertificateRequestType RequestType { get; set; }

        public string SubjectDistinguishedName { get; set; }

        public CertificateEnrollmentStatus RequestStatus { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// Nullable, so a request can carry no failure status at all.
        /// </summary>
        public CertificateOperationStatus? FailureStatus { get; set; }

        public string ErrorText { get; set; }

        public EmailAddress MailAddress { get; set; }

        public bool PublishToOpenKeys { get; set; }
    }
}
