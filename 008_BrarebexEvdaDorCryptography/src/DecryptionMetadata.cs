/*
 * Read-only description of how content was decrypted: the algorithm, plus optional RSA padding,
 * key length, signature validation result and content name, all stored as given.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Security.Cryptography;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Cryptography
{
    public class DecryptionMetadata
    {
        public EncryptionAlgorithm EncryptionAlgorithm { get; }
        public RSAEncryptionPaddingMode? Padding { get; }
        /// <summary>
        /// Null when no key length was passed.
        /// </summary>
        public int? KeyLength { get; }
        public SignatureValidationResult SignatureValidationResult { get; }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        public string ContentName { get; }

        /// <summary>
        /// Only the algorithm is required; any argument left out stays null.
        /// </summary>
        public DecryptionMetadata(EncryptionAlgorithm encryptionAlgorithm, RSAEncryptionPaddingMode? padding = null, int? keyLength = null, SignatureValidationResult signatureValidationResult = null, string contentName = null)
        {
            EncryptionAlgorithm = encryptionAlgorithm;
            Padding = padding;
            KeyLength = keyLength;
            SignatureValidationResult = signatureValidationResult;
            ContentName = contentName;
        }
    }
}
