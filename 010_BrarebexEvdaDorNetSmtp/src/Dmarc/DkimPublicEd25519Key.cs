using Brarebex.EvdaDor.Dmarc;
using Brarebex.EvdaDor.Security.Cryptography;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents a dkim Ed25519 encrypted public key
    /// </summary>
    public sealed class DkimPublicEd25519Key : DkimPublicKey
    {
        internal byte[] PublicKey { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DkimPublicEd25519Key"/> class
        /// </summary>
        /// <param name="publicKey">The ED25519 public key</param>
        /// <param name="notes">Notes associated with the key</param>
        public DkimPublicEd25519Key(byte[] publicKey, string notes)
            : base(DkimSignatures.Sha256, notes)
        {
            // The key bytes are stored as given; a key built here always accepts only SHA-256
            // signatures.
            PublicKey = publicKey;
        }

        /// <inheritdoc />
        public override bool Verify(byte[] headerHashValue, byte[] headerSignatureData, DkimAlgorithm dkimAlgorithm)
        {
            // The argument to this override is ignored because Ed25519 keys are only paired with
            // SHA-256.
            return Ed25519.FromPublicKey(PublicKey).Verify(headerSignatureData, headerHashValue);
        }
    }
}
