using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Model of the administrative notification listing the certificates OpenKeys did not publish.
    /// </summary>
    public class OpenKeysPublishCertificateErrorCollectionModel
    {
        public IReadOnlyCollection<OpenKeysPublishCertificateErrorModel> Errors { get; }

        public OpenKeysPublishCertificateErrorCollectionModel([NotNull, ItemNotNull] IReadOnlyCollection<OpenKeysPublishCertificateErrorModel> errors)
        {
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
        }
    }

    /// <summary>
    /// One certificate OpenKeys did not publish, with the reason.
    /// </summary>
    public class OpenKeysPublishCertificateErrorModel
    {
        public X509Certificate2 Certificate { get; }

        public HttpStatusCode HttpStatusCode { get; }

        public string HttpStatusDescription { get; }

        /// <summary>
        /// The error code OpenKeys returned; null when the response carried none.
        /// </summary>
        public OpenKeysPublishCertificateErrorCode? ErrorCode { get; }

        /// <summary>
        /// The chain errors of a failed validation; empty when there are none.
        /// </summary>
        public IReadOnlyCollection<X509ChainStatusFlags> CertificateErrors { get; }

        public OpenKeysPublishCertificateErrorModel([NotNull] X509Certificate2 certificate, HttpStatusCode httpStatusCode, string httpStatusDescription, OpenKeysPublishCertificateErrorCode? errorCode, [CanBeNull] IEnumerable<X509ChainStatusFlags> certificateErrors)
        {
            Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
            HttpStatusCode = httpStatusCode;
            HttpStatusDescription = httpStatusDescription;
            ErrorCode = errorCode;
            CertificateErrors = certificateErrors?.ToList() ?? new List<X509ChainStatusFlags>();
        }
    }
}
