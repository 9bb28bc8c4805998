using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The id of a large file as put into download links: folder id, content key, recipient and the kind of the
    /// request, protected with the secure data service so that it can be neither read nor changed.
    /// </summary>
    public sealed class EncryptedFileId
    {
        private const byte FormatVersion = 1;

        [Flags]
        private enum Kinds : byte
        {
            None = 0,
            PasswordProtected = 1,
            Quarantine = 2,
            Synchronization = 4,
        }

        private readonly Kinds _Kinds;

        public EncryptedFileId(string folderId, byte[] encryptionKey, string recipient, bool isPasswordProtected)
            : this(folderId, encryptionKey, recipient, isPasswordProtected ? Kinds.PasswordProtected : Kinds.None)
        {
        }

        private EncryptedFileId(string folderId, byte[] encryptionKey, string recipient, Kinds kinds)
        {
            FolderId = folderId ?? throw new ArgumentNullException(nameof(folderId));
            EncryptionKey = encryptionKey;
            Recipient = recipient;
            _Kinds = kinds;
        }

        /// <summary>
        /// Reads an id made by <see cref="Encrypt"/>; throws when it was changed or protected under another secret.
        /// </summary>
        public EncryptedFileId([NotNull] byte[] encrypted, [NotNull] ISecureDataService secureDataService)
        {
            byte[] plain = secureDataService.UnprotectBuffer(encrypted) ?? throw new CryptographicException("The file id cannot be read.");
            using (var reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
            {
                if (reader.ReadByte() != FormatVersion)
                {
                    throw new CryptographicException("The file id has an unknown format.");
                }

                _Kinds = (Kinds)reader.ReadByte();
                FolderId = reader.ReadString();
                int keyLength = reader.ReadInt32();
                EncryptionKey = keyLength < 0 ? null : reader.ReadBytes(keyLength);
                Recipient = reader.ReadBoolean() ? reader.ReadString() : null;
            }
        }

        /// <summary>
        /// The id another Web Portal role uses to copy the stored container.
        /// </summary>
        public static EncryptedFileId ForSynchronization(string folderId) => new EncryptedFileId(folderId, null, null, Kinds.Synchronization);

        public string FolderId { get; }

        [CanBeNull]
        public byte[] EncryptionKey { get; }

        [CanBeNull]
        public string Recipient { get; }

        /// <summary>
        /// The first eight characters of the Base64 SHA-256 hash of the lower-case recipient, or null.
        /// </summary>
        public string RecipientHash
        {
            get
            {
                if (Recipient == null)
                {
                    return null;
                }

                using (var sha = SHA256.Create())
                {
                    return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Recipient.ToLowerInvariant()))).Substring(0, 8);
                }
            }
        }

        public bool IsPasswordProtected => (_Kinds & Kinds.PasswordProtected) != 0;

        public bool IsQuarantine => (_Kinds & Kinds.Quarantine) != 0;

        public bool IsSynchronization => (_Kinds & Kinds.Synchronization) != 0;

        public byte[] Encrypt([NotNull] ISecureDataService secureDataService)
        {
            var buffer = new MemoryStream();
            using (var writer = new BinaryWriter(buffer, Encoding.UTF8))
            {
                writer.Write(FormatVersion);
                writer.Write((byte)_Kinds);
                writer.Write(FolderId);
                writer.Write(EncryptionKey?.Length ?? -1);
                if (EncryptionKey != null)
                {
                    writer.Write(EncryptionKey);
                }

                writer.Write(Recipient != null);
                if (Recipient != null)
                {
                    writer.Write(Recipient);
                }
            }

            return secureDataService.Protect(buffer.ToArray());
        }
    }
}
