using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// An implementation of a cryptographic environment.
    /// </summary>
    [UsedImplicitly]
    public sealed class CryptographicEnvironment : ICryptographicEnvironment
    {
        private readonly CryptographicEnvironmentConfigurationSection _Configuration;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="configurationManager">An instance of the configuration manager.</param>
        public CryptographicEnvironment([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
                throw new ArgumentNullException(nameof(configurationManager));

            // A missing configuration section is created on first use, so _Configuration is never
            // null afterwards.
            _Configuration = CryptographicEnvironmentConfigurationSection.Open(configurationManager)
                          ?? CryptographicEnvironmentConfigurationSection.Create(configurationManager);
        }

        /// <summary>
        /// Gets the current time.
        /// </summary>
        /// <returns>Returns the current time.</returns>
        public DateTime GetCurrentTime()
        {
            // UTC, so time comparisons do not depend on the server's time zone.
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Returns an enumeration of all supported encryption algorithms.
        /// </summary>
        /// <returns>Returns an enumeration of encryption algorithms.</returns>
        public IEnumerable<EncryptionAlgorithm> GetSupportedEncryptionAlgorithms()
        {
            // The sequence is lazy: the advanced-feature setting is read each time the enumeration
            // runs, not when the method is called.
            yield return EncryptionAlgorithm.Rc2;
            yield return EncryptionAlgorithm.TripleDes;
            yield return EncryptionAlgorithm.Aes128;
            yield return EncryptionAlgorithm.Aes192;
            yield return EncryptionAlgorithm.Aes256;

            // These algorithms are offered only when advanced features are enabled in the
            // configuration.
            if (CanExecuteAdvancedCryptographicFeatures())
            {
                yield return EncryptionAlgorithm.Idea;
                yield return EncryptionAlgorithm.Cast128;
                yield return EncryptionAlgorithm.Rc6;
                yield return EncryptionAlgorithm.Twofish;
                yield return EncryptionAlgorithm.Camellia;
            }
        }

        /// <summary>
        /// Returns an enumeration of all supported message integrity check algorithms.
        /// </summary>
        /// <returns>Returns an enumeration of message integrity check algorithms.</returns>
        public IEnumerable<MessageIntegrityCheckAlgorithm> GetSupportedMessageIntegrityCheckAlgorithms()
        {
            yield return MessageIntegrityCheckAlgorithm.Md5;
            yield return MessageIntegrityCheckAlgorithm.Sha1;

            // The SHA-2 family is offered only with advanced features enabled; MD5 and SHA-1 are
            // always listed.
            if (CanExecuteAdvancedCryptographicFeatures())
            {
                yield return MessageIntegrityCheckAlgorithm.Sha256;
                yield return MessageIntegrityCheckAlgorithm.Sha384;
                yield return MessageIntegrityCheckAlgorithm.Sha512;
            }
        }

        private bool CanExecuteAdvancedCryptographicFeatures()
        {
            return _Configuration.AdvancedCryptographicFeatures.AreEnabled;
        }
    }
}
