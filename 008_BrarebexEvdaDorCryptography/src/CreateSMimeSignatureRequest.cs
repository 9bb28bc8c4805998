/*
 * S/MIME signature request: on top of the base streams and settings it holds the signing key,
 * which certificates to include, the RSA signature padding and whether to add S/MIME capabilities.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    public sealed class CreateSMimeSignatureRequest : CreateSignatureRequest
    {
        public SMimeSignatureKey SignatureKey { get; }
        public X509IncludeOption CertificatesToInclude { get; }
        public bool IncludeSmimeCapabilities { get; }
        public RSASignaturePadding RsaSignaturePadding { get; }

        [SuppressMessage("ReSharper", "PossibleUnintendedReferenceComparison")]
        public CreateSMimeSignatureRequest([NotNull] Stream message, [NotNull] Stream output, int length, MessageIntegrityCheckAlgorithm algorithm, SignaturePlacement placement, [NotNull] SMimeSignatureKey signatureKey, X509IncludeOption certificatesToInclude, RSASignaturePadding rsaSignaturePadding, bool includeSmimeCapabilities = true) : base(message, output, length, algorithm, placement)
        {
            CertificatesToInclude = certificatesToInclude;
            RsaSignaturePadding = rsaSignaturePadding;
            IncludeSmimeCapabilities = includeSmimeCapabilities;
            // The key is checked last, after the base constructor has already validated both
            // streams, so a null stream is reported before a null key.
            SignatureKey = signatureKey ?? throw new ArgumentNullException(nameof(signatureKey));
        }
    }
}
