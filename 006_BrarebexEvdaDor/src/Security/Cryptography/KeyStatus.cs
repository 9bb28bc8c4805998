/*
 * Immutable, serializable snapshot of one key: its identifier, its type and whether it is the
 * active signing and/or encryption key, as carried in the key replication lists.
 */
using System;

using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    [Serializable]
    public sealed class KeyStatus
    {
        public KeyIdentifier Identifier { get; }

        public bool IsActiveSigningKey { get; }

        public bool IsActiveEncryptionKey { get; }

        public KeyType KeyType { get; }

        /// <summary>
        /// The encryption flag comes before the signing flag here, so swapped arguments silently
        /// exchange the roles.
        /// </summary>
        public KeyStatus(KeyIdentifier identifier, bool isActiveEncryptionKey, bool isActiveSigningKey, KeyType keyType)
        {
            Identifier = identifier;
            IsActiveSigningKey = isActiveSigningKey;
            IsActiveEncryptionKey = isActiveEncryptionKey;
            KeyType = keyType;
        }
    }
}
