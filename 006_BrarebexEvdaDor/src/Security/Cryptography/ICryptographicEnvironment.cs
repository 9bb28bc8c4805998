using System;
using System.Collections.Generic;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// The time and the algorithms the cryptographic operations may use.
    /// </summary>
    public interface ICryptographicEnvironment
    {
        /// <summary>
        /// Gets the current time (UTC).
        /// </summary>
        DateTime GetCurrentTime();

        /// <summary>
        /// Returns the supported encryption algorithms.
        /// </summary>
        IEnumerable<EncryptionAlgorithm> GetSupportedEncryptionAlgorithms();

        /// <summary>
        /// Returns the supported message integrity check algorithms.
        /// </summary>
        IEnumerable<MessageIntegrityCheckAlgorithm> GetSupportedMessageIntegrityCheckAlgorithms();
    }
}
