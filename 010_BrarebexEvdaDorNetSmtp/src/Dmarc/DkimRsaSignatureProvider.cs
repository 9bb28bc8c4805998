using System;
using System.Security.Cryptography;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents a provider for dkim RSA encrypted signatures
    /// </summary>
    public class DkimRsaSignatureProvider : DkimSignatureProvider
    {
        private readonly Asn1RsaPrivateKey _PrivateKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="DkimRsaSignatureProvider"/> class
        /// </summary>
        /// <param name="privateKey">The private key used to sign a message</param>
        /// <param name="selector">The dns dkim selector name</param>
        /// <param name="domain">The domain identifier</param>
        public DkimRsaSignatureProvider([NotNull] Asn1RsaPrivateKey privateKey, string selector, string domain)
            :
            base(selector, domain)
        {
            // The key is kept in parsed form and only imported into an RSA object when a signature
            // is made.
            this._PrivateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
        }

        /// <inheritdoc />
        public override DkimAlgorithm SignatureAlgorithm => DkimAlgorithm.RsaSha256Algorithm;

        /// <inheritdoc />
        public override byte[] SignHeaderData(byte[] data)
        {
            // A fresh RSA object per call, so concurrent signing calls do not share key state.
            using (var rsa = RSA.Create())
            {
                rsa.ImportParameters(this._PrivateKey.GetRsaParameters());
                // The data passed in must already be a SHA-256 hash; it is signed with PKCS#1 v1.5
                // padding and not hashed again.
                return rsa.SignHash(
                    data,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pkcs1);
            }
        }
    }
}
