using System.Security.Cryptography;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents a dkim public key
    /// </summary>
    public sealed class DkimPublicRsaKey : DkimPublicKey
    {
        internal Asn1RsaPublicKey PublicKey { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DkimPublicRsaKey"/> class
        /// </summary>
        /// <param name="publicKey">The rsa public key</param>
        /// <param name="allowedSignatures">The supported dkim signatures</param>
        /// <param name="notes">Notes associated with the key</param>
        public DkimPublicRsaKey(Asn1RsaPublicKey publicKey, DkimSignatures allowedSignatures, string notes)
            : base(allowedSignatures, notes)
        {
            this.PublicKey = publicKey;
        }

        /// <inheritdoc />
        public override bool Verify(byte[] headerHashValue, byte[] headerSignatureData, DkimAlgorithm dkimAlgorithm)
        {
            // A new RSA instance is built and disposed for each check.
            using (RSA rsa = this.PublicKey.ToRsa())
            {
                // Any algorithm other than RSA-SHA256 is treated as SHA-1, so the hash passed in
                // must match that length.
                return rsa.VerifyHash(
                    headerHashValue,
                    headerSignatureData,
                    dkimAlgorithm == DkimAlgorithm.RsaSha256Algorithm ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1,
                    RSASignaturePadding.Pkcs1);
            }
        }
    }
}
