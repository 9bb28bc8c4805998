// Replacement for the SecurityDriven.Inferno library: SecurityDriven.Inferno.SuiteB, authenticated
// encryption (encrypt-then-MAC) under a master key with AES-256-CBC and HMAC-SHA384. The wire
// format is this replacement's own: data sealed by the original library does not open here.
using System;
using System.Security.Cryptography;
using SecurityDriven.Inferno.Extensions;
using SecurityDriven.Inferno.Kdf;

namespace SecurityDriven.Inferno
{
    public static class SuiteB
    {
        private const int ContextLength = 16;
        private const int EncryptionKeyLength = 32;
        private const int MacKeyLength = 32;
        private const int IvLength = 16;
        private const int MacLength = 24;

        /// <summary>
        /// Makes the HMAC of the suite, HMAC-SHA384.
        /// </summary>
        public static Func<HMAC> HmacFactory { get; } = () => new HMACSHA384();

        /// <summary>
        /// Encrypts <paramref name="plaintext"/> as context || AES-256-CBC ciphertext || MAC. The keys and
        /// the IV of each call come from <paramref name="masterKey"/> and a random 16-byte context
        /// (SP 800-108 counter mode); the MAC is HMAC-SHA384 of context and ciphertext, cut to 24 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] masterKey, ArraySegment<byte> plaintext)
        {
            if (masterKey == null) throw new ArgumentNullException(nameof(masterKey));

            var context = new byte[ContextLength];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(context);
            }

            byte[] sessionKey = DeriveSessionKey(masterKey, context);
            try
            {
                byte[] ciphertext;
                using (Aes aes = CreateAes(sessionKey))
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    ciphertext = encryptor.TransformFinalBlock(plaintext.Array, plaintext.Offset, plaintext.Count);
                }

                var result = new byte[ContextLength + ciphertext.Length + MacLength];
                Buffer.BlockCopy(context, 0, result, 0, ContextLength);
                Buffer.BlockCopy(ciphertext, 0, result, ContextLength, ciphertext.Length);
                byte[] mac = ComputeMac(sessionKey, result, ContextLength + ciphertext.Length);
                Buffer.BlockCopy(mac, 0, result, ContextLength + ciphertext.Length, MacLength);
                return result;
            }
            finally
            {
                sessionKey.ClearBytes();
            }
        }

        /// <summary>
        /// Checks the MAC of data made by <see cref="Encrypt"/> and decrypts it. Returns null when the
        /// data is too short or the MAC does not match (wrong key or altered data).
        /// </summary>
        public static byte[] Decrypt(byte[] masterKey, ArraySegment<byte> ciphertext)
        {
            if (masterKey == null) throw new ArgumentNullException(nameof(masterKey));

            int encryptedLength = ciphertext.Count - ContextLength - MacLength;
            if (encryptedLength < IvLength || encryptedLength % IvLength != 0)
            {
                return null;
            }

            var data = new byte[ciphertext.Count];
            Buffer.BlockCopy(ciphertext.Array, ciphertext.Offset, data, 0, ciphertext.Count);

            var context = new byte[ContextLength];
            Buffer.BlockCopy(data, 0, context, 0, ContextLength);

            byte[] sessionKey = DeriveSessionKey(masterKey, context);
            try
            {
                byte[] mac = ComputeMac(sessionKey, data, ContextLength + encryptedLength);

                // Every byte is compared, so the time taken does not tell where a mismatch lies.
                int difference = 0;
                for (int i = 0; i < MacLength; i++)
                {
                    difference |= mac[i] ^ data[ContextLength + encryptedLength + i];
                }

                if (difference != 0)
                {
                    return null;
                }

                using (Aes aes = CreateAes(sessionKey))
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, ContextLength, encryptedLength);
                }
            }
            finally
            {
                sessionKey.ClearBytes();
            }
        }

        private static byte[] DeriveSessionKey(byte[] masterKey, byte[] context)
        {
            var sessionKey = new byte[EncryptionKeyLength + MacKeyLength + IvLength];
            SP800_108_Ctr.DeriveKey(HmacFactory, masterKey, null, context, sessionKey);
            return sessionKey;
        }

        private static Aes CreateAes(byte[] sessionKey)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            var key = new byte[EncryptionKeyLength];
            var iv = new byte[IvLength];
            Buffer.BlockCopy(sessionKey, 0, key, 0, EncryptionKeyLength);
            Buffer.BlockCopy(sessionKey, EncryptionKeyLength + MacKeyLength, iv, 0, IvLength);
            aes.Key = key;
            aes.IV = iv;
            key.ClearBytes();
            return aes;
        }

        private static byte[] ComputeMac(byte[] sessionKey, byte[] data, int count)
        {
            var macKey = new byte[MacKeyLength];
            Buffer.BlockCopy(sessionKey, EncryptionKeyLength, macKey, 0, MacKeyLength);
            using (HMAC hmac = HmacFactory())
            {
                hmac.Key = macKey;
                macKey.ClearBytes();
                return hmac.ComputeHash(data, 0, count);
            }
        }
    }
}
