/*
 * Carries the details of a failed OpenKeys certificate publish to the gateway roles. It holds the
 * certificate, the HTTP status and text, the optional OpenKeys error code and the optional chain
 * errors. It is marked serializable so it can be replicated, and every value is fixed in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// A certificate OpenKeys did not publish, sent to the gateway roles, which notify the administrator.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.Gateway)]
    public class OpenKeysFailedCertificatePublishRequestReplicationArtefact : ReplicationArtifact
    {
        public X509Certificate2 Certificate { get; }

        public HttpStatusCode HttpStatusCode { get; }

        public string HttpStatusDescription { get; }

        /// <summary>
        /// The error code OpenKeys returned; null when the response carried none.
        /// </summary>
        public OpenKeysPublishCertificateErrorCode? OpenKeysErrorCode { get; }

        /// <summary>
        /// Null when OpenKeys reported no chain errors. Otherwise it holds the list copied in the
        /// constructor.
        /// </summary>
        [CanBeNull]
        public IEnumerable<X509ChainStatusFlags> OpenKeysCertificateErrors { get; }

        public OpenKeysFailedCertificatePublishRequestReplicationArtefact([NotNull] X509Certificate2 certificate, HttpStatusCode httpStatusCode, string httpStatusDescription, OpenKeysPublishCertificateErrorCode? openKeysErrorCode, [CanBeNull] IEnumerable<X509ChainStatusFlags> openKeysCertificateErrors)
        {
            // The certificate is the one required value, and a null certificate throws at once.
            Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
            HttpStatusCode = httpStatusCode;
            HttpStatusDescription = httpStatusDescription;
            OpenKeysErrorCode = openKeysErrorCode;
            // ToList takes a snapshot, so later changes to the caller's sequence do not reach the
            // replicated artefact. A null sequence stays null.
            OpenKeysCertificateErrors = openKeysCertificateErrors?.ToList();
        }
    }
}
