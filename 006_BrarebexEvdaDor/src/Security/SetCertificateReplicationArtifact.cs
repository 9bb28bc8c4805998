using System;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Adds a certificate to a store on the receiving roles.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.EvdaDorFrontend | ReplicationTargetRoles.EvdaDorIntranetRole | ReplicationTargetRoles.EvdaDorGateway)]
    public class SetCertificateReplicationArtifact : CertificateReplicationArtifact
    {
        /// <summary>
        /// Takes the certificate with its private key, if it has one.
        /// </summary>
        public SetCertificateReplicationArtifact([NotNull] X509Certificate2 certificate, CertificateStoreId storeId, CertificateStoreLocation storeLocation)
            : this(certificate, storeId, storeLocation, default(bool?))
        {
        }

        /// <summary>
        /// Takes the certificate with its private key when <paramref name="exportPrivateKey"/> is true, or when it is null and the
        /// certificate has one. The private key travels as PKCS#12 without a password.
        /// </summary>
        public SetCertificateReplicationArtifact([NotNull] X509Certificate2 certificate, CertificateStoreId storeId, CertificateStoreLocation storeLocation, bool? exportPrivateKey)
            : base(storeId)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            StoreLocation = storeLocation;
            Thumbprint = certificate.Thumbprint;
            SerializedCertificate = certificate.HasPrivateKey && exportPrivateKey.GetValueOrDefault(true)
                ? certificate.Export(X509ContentType.Pkcs12)
                : certificate.Export(X509ContentType.Cert);
        }

        public string Thumbprint { get; private set; }

        public CertificateStoreLocation StoreLocation { get; private set; }

        public byte[] SerializedCertificate { get; private set; }
    }
}
