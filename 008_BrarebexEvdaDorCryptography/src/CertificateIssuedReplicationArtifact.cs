/*
 * Replication artifact that announces an issued certificate: the base subject name is read from
 * the certificate's Subject, and the chain certificates are copied into an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Replication;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    [Serializable]
    public class CertificateIssuedReplicationArtifact : CertificateOperationReplicationArtifact
    {
        /// <summary>
        /// The base constructor argument is computed by GetDistinguishedName before this body runs,
        /// so a null certificate is rejected there first.
        /// </summary>
        public CertificateIssuedReplicationArtifact([NotNull] X509Certificate2 certificate, IEnumerable<X509Certificate2> chainCertificates) : base(GetDistinguishedName(certificate))
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            Certificate = certificate;
            // A null chain becomes an empty array, so ChainCertificates is not null right after
            // construction, though its public setter can still change that.
            ChainCertificates = chainCertificates?.ToArray() ?? new X509Certificate2[0];
        }

        private static string GetDistinguishedName([NotNull] X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            return certificate.Subject;
        }

        public X509Certificate2 Certificate { get; set; }

        public X509Certificate2[] ChainCertificates { get; set; }
    }
}
