/*
 * Decryption result that pairs non-null content with the metadata of how it was decrypted.
 */
using System;
using System.Security.Cryptography;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    public class DecryptedContent<T> : DecryptionMetadata where T : class
    {
        public T Content { get; }

        /// <summary>
        /// The base takes padding before keyLength, so the arguments are reordered here; no content
        /// name is passed, so it stays null.
        /// </summary>
        public DecryptedContent([NotNull] T content, EncryptionAlgorithm encryptionAlgorithm, int? keyLength, RSAEncryptionPaddingMode? padding = null, [CanBeNull] SignatureValidationResult signatureValidationResult = null) : base(encryptionAlgorithm, padding, keyLength, signatureValidationResult)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }
    }
}
