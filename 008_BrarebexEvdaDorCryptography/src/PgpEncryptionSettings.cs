using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Security;
using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents the PGP settings used for encrypting PGP messages.
    /// </summary>
    public sealed class PgpEncryptionSettings : EncryptionSettings
    {
        /// <summary>
        /// Gets the PGP keys used for encryption.
        /// </summary>
        public IEnumerable<IPgpKey> Keys { get; }

        /// <summary>
        /// Gets the filename used in the PGP literal data packet.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpEncryptionSettings"/> class.
        /// </summary>
        /// <param name="keys">The keys used for encryption.</param>
        /// <param name="fileName">The filename used in the PGP literal data packet.</param>
        /// <exception cref="ArgumentNullException">
        /// keys.
        /// </exception>
        public PgpEncryptionSettings([NotNull] IEnumerable<IPgpKey> keys, string fileName = null)
        {
            // The file name may stay null because it is optional for the literal data packet.
            FileName = fileName;

            if (keys is null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // The keys are materialised once, so the settings keep a fixed set even if the
            // caller's sequence changes; an empty set is not rejected here.
            Keys = keys.Execute();
        }
    }
}
