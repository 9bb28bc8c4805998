using Brarebex.EvdaDor.Dmarc;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// The base class for dkim public keys
    /// </summary>
    public abstract class DkimPublicKey
    {
        /// <summary>
        /// Gets the supported dkim signatures of the public key
        /// </summary>
        public DkimSignatures AllowedSignatures { get; }

        /// <summary>
        /// The notes associated with the key
        /// </summary>
        public string Notes { get; }

        /// <summary>
        /// Verifies a dkim signature
        /// </summary>
        /// <param name="headerHashValue">The header hash value</param>
        /// <param name="headerSignatureData">The signed header hash</param>
        /// <returns>True, if the signature is valid, otherwise false</returns>
        public abstract bool Verify(byte[] headerHashValue, byte[] headerSignatureData, DkimAlgorithm dkimAlgorithm);

        /// <summary>
        /// Initializes a new instance of the <see cref="DkimPublicKey"/> class
        /// </summary>
        /// <param name="allowedSignatures">The allowed signatures</param>
        /// <param name="notes">Notes associated with the key</param>
        public DkimPublicKey(DkimSignatures allowedSignatures, string notes)
        {
            // Flags checked by the verifier against the algorithm named in the signature header
            // before any hashing happens.
            AllowedSignatures = allowedSignatures;
            // Free text from the key record, stored without validation.
            Notes = notes;
        }
    }
}
