using System;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Defines the key operations for which a key can be used.
    /// </summary>
    [Flags]
    public enum ValidKeyOperations
    {
        /// <summary>
        /// The key can't be used for any operation.
        /// </summary>
        None = 0,

        /// <summary>
        /// The key can be used to sign a message.
        /// </summary>
        Signing = 1,

        /// <summary>
        /// The key can be used to encrypt a message.
        /// </summary>
        Encryption = 2
    }
}
