/*
 * Holds the identity of a key used for email: an id, a thumbprint and a key kind, all checked once
 * in the constructor and read-only afterwards. Two settable flags mark whether it is the active
 * encryption or signing key.
 */
using System;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    internal sealed class EmailCertificate
    {
        public EmailCertificate(Guid id, string thumbprint, KeyType keyType)
        {
            // An empty thumbprint also throws ArgumentNullException, not only null.
            if (string.IsNullOrEmpty(thumbprint))
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }

            if (id == Guid.Empty)
            {
                throw new ArgumentException("id must be a valid Guid and not Guid.Empty.", nameof(id));
            }

            // Rejects every other KeyType value, including undefined integers cast to the enum.
            if (keyType != KeyType.PgpKey && keyType != KeyType.X509Certificate)
            {
                throw new ArgumentException("keyType must either be KeyType.PgpKey or KeyType.X509Certificate",
                    nameof(keyType));
            }

            Id = id;
            Thumbprint = thumbprint;
            KeyType = keyType;
        }

        public Guid Id { get; private set; }
        public bool IsActiveEncryptionCertificate { get; set; }
        public bool IsActiveSigningCertificate { get; set; }
        public string Thumbprint { get; private set; }
        public KeyType KeyType { get; private set; }
    }
}
