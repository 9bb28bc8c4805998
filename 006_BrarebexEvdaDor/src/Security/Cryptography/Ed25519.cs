using System;
using JetBrains.Annotations;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Represents an Ed25519 key (PureEdDSA, RFC 8032) that signs or verifies data.
    /// </summary>
    public sealed class Ed25519
    {
        private const int KeySize = 32;

        [CanBeNull]
        private readonly Ed25519PrivateKeyParameters _PrivateKey;

        [NotNull]
        private readonly Ed25519PublicKeyParameters _PublicKey;

        private Ed25519([CanBeNull] Ed25519PrivateKeyParameters privateKey, [NotNull] Ed25519PublicKeyParameters publicKey)
        {
            _PrivateKey = privateKey;
            _PublicKey = publicKey;
        }

        /// <summary>
        /// Creates an instance that can only verify signatures.
        /// </summary>
        /// <param name="publicKey">The 32 byte public key.</param>
        /// <exception cref="ArgumentException">The key is not a valid Ed25519 public key.</exception>
        public static Ed25519 FromPublicKey([NotNull] byte[] publicKey)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException(nameof(publicKey));
            }

            if (publicKey.Length != KeySize)
            {
                throw new ArgumentException($"An Ed25519 public key has {KeySize} bytes, not {publicKey.Length}.", nameof(publicKey));
            }

            return new Ed25519(null, new Ed25519PublicKeyParameters(publicKey, 0));
        }

        /// <summary>
        /// Creates an instance that can sign and verify.
        /// </summary>
        /// <param name="privateKey">The 32 byte private key (the seed of RFC 8032), or a PKCS#8
        /// PrivateKeyInfo structure (RFC 8410) that contains it.</param>
        /// <exception cref="ArgumentException">The data is not an Ed25519 private key.</exception>
        public static Ed25519 FromPrivateKey([NotNull] byte[] privateKey)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            Ed25519PrivateKeyParameters parameters;
            if (privateKey.Length == KeySize)
            {
                parameters = new Ed25519PrivateKeyParameters(privateKey, 0);
            }
            else
            {
                AsymmetricKeyParameter key;
                try
                {
                    key = PrivateKeyFactory.CreateKey(privateKey);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("The data is neither an Ed25519 seed nor a PKCS#8 private key.", nameof(privateKey), ex);
                }

                parameters = key as Ed25519PrivateKeyParameters
                             ?? throw new ArgumentException("The PKCS#8 structure does not contain an Ed25519 key.", nameof(privateKey));
            }

            return new Ed25519(parameters, parameters.GeneratePublicKey());
        }

        /// <summary>
        /// Signs the data.
        /// </summary>
        /// <param name="data">The data to sign; for DKIM, the SHA-256 hash of the canonicalized header fields.</param>
        /// <returns>The 64 byte signature.</returns>
        /// <exception cref="InvalidOperationException">The instance holds only a public key.</exception>
        public byte[] Sign([NotNull] byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (_PrivateKey == null)
            {
                throw new InvalidOperationException("This Ed25519 key has no private key and cannot sign.");
            }

            var signer = new Ed25519Signer();
            signer.Init(true, _PrivateKey);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        /// <summary>
        /// Verifies a signature of the data.
        /// </summary>
        /// <param name="signature">The signature.</param>
        /// <param name="data">The data that was signed.</param>
        /// <returns><c>true</c> if the signature is valid; <c>false</c> otherwise, also for a signature of the wrong length.</returns>
        public bool Verify([NotNull] byte[] signature, [NotNull] byte[] data)
        {
            if (signature == null)
            {
                throw new ArgumentNullException(nameof(signature));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var verifier = new Ed25519Signer();
            verifier.Init(false, _PublicKey);
            verifier.BlockUpdate(data, 0, data.Length);
            return verifier.VerifySignature(signature);
        }
    }
}
