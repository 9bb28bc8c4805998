using JetBrains.Annotations;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Contains various extensions for <see cref="EncryptionAlgorithm"/>.
    /// </summary>
    public static class EncryptionAlgorithmExtension
    {
        /// <summary>
        /// Selects the specified encryption algorithm if initialized; otherwise, return <see cref="EncryptionAlgorithm.Aes128"/>.
        /// </summary>
        /// <param name="instance">The encryption algorithm instace to check.</param>
        /// <returns>Returns the specified encryption algorithm if initialized; otherwise, return <see cref="EncryptionAlgorithm.Aes128"/>.</returns>
        public static EncryptionAlgorithm OrDefault([CanBeNull] this EncryptionAlgorithm? instance)
        {
            // A null algorithm falls back to Aes128, so an unset setting never reaches callers as
            // null.
            return instance ?? EncryptionAlgorithm.Aes128;
        }
    }
}
