/*
 * Signature request bound to an X.509 certificate and an optional chain of further certificates;
 * the base checks the two streams, then this constructor checks the certificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using InfiniTec.Collection.Generic;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Encapsulates a (detached) X509 certificate signature as defined in RFC5652.
    /// </summary>
    public class CreateX509CertificateSignatureRequest : CreateSignatureRequest
    {
        public X509Certificate2 Certificate { get; }
        public IEnumerable<X509Certificate2> CertificateChain { get; }

        public CreateX509CertificateSignatureRequest([NotNull] Stream message, [NotNull] Stream output, int length, MessageIntegrityCheckAlgorithm algorithm, SignaturePlacement placement, [NotNull] X509Certificate2 certificate, [CanBeNull] IEnumerable<X509Certificate2> certificateChain = null) : base(message, output, length, algorithm, placement)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // A null chain is replaced by an empty sequence, so consumers can enumerate
            // CertificateChain right after construction without a null check.
            CertificateChain = certificateChain?.Execute() ?? Enumerable.Empty<X509Certificate2>();
            Certificate = certificate;
        }
    }
}
