/*
 * Revocation request tagged with the type name "dfn" that holds an integer RaId, a serial string
 * and a SHA-1 hash of a revocation password alongside the subject name.
 */
using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    public class DfnCertificateRevocationRequest : CertificateRevocationRequest
    {
        public int RaId { get; }
        public string Serial { get; }
        public byte[] RevocationPasswordSha1Hash { get; }

        protected internal override string TypeName => "dfn";
        
        public DfnCertificateRevocationRequest(int raId, [NotNull] string serial, [NotNull] byte[] revocationPasswordSha1Hash, string subjectDistinguishedName) : base(subjectDistinguishedName)
        {
            RaId = raId;
            // Serial and hash must not be null, while the subject name is passed to the base
            // without any check.
            Serial = serial ?? throw new ArgumentNullException(nameof(serial));
            RevocationPasswordSha1Hash = revocationPasswordSha1Hash ?? throw new ArgumentNullException(nameof(revocationPasswordSha1Hash));
        }
    }
}
