/*
 * Wraps a container stream and applies AES in counter mode, so the same XOR both encrypts on Write
 * and decrypts on Read and the container keeps the file's exact size. The keystream for byte n
 * comes from encrypting a counter block made of an id-derived nonce and n / 16, so any position
 * can be decrypted without reading what comes before it. That lets StorageService append each
 * upload chunk by starting at the current container length and read from offset 0. The class owns
 * the inner stream and disposes it with itself.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// Encrypts or decrypts a container with AES in counter mode, so chunks can be appended and the container
    /// has the size of the file. The counter starts at a nonce taken from the folder id.
    /// </summary>
    internal sealed class AesCtrStream : Stream
    {
        private readonly Stream _Inner;
        private readonly ICryptoTransform _Encryptor;
        private readonly byte[] _Nonce;
        /// <summary>
        /// Keystream of the block numbered _KeyStreamBlock; -1 means none is computed yet, so the
        /// first byte always computes one.
        /// </summary>
        private readonly byte[] _KeyStream = new byte[16];
        private long _Position;
        private long _KeyStreamBlock = -1;

        public AesCtrStream(Stream inner, byte[] key, string id, long position)
        {
            _Inner = inner;
            _Position = position;
            using (var sha = SHA256.Create())
            {
                // A key of any other length is replaced by its 32-byte SHA-256 hash, so it always
                // fits AES-256.
                if (key.Length != 16 && key.Length != 24 && key.Length != 32)
                {
                    key = sha.ComputeHash(key);
                }

                _Nonce = new byte[16];
                // The first 8 bytes of the nonce come from the SHA-256 of the id; the last 8 stay
                // zero and are overwritten with the block number for every counter.
                Array.Copy(sha.ComputeHash(Encoding.UTF8.GetBytes(id)), _Nonce, 8);
            }

            using (Aes aes = Aes.Create())
            {
                // ECB without padding turns the encryptor into a single-block function: one
                // 16-byte counter in, 16 keystream bytes out.
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                _Encryptor = aes.CreateEncryptor(key, null);
            }
        }

        private void Transform(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++, _Position++)
            {
                // Example: at position 35 the block is 2, its counter is the nonce with 2 in bytes
                // 8 to 15 in the machine's byte order, and the byte is XORed with keystream byte
                // 35 % 16 = 3. A new block is encrypted only when the position crosses into the
                // next 16 bytes.
                long block = _Position / 16;
                if (block != _KeyStreamBlock)
                {
                    byte[] counter = (byte[])_Nonce.Clone();
                    byte[] blockBytes = BitConverter.GetBytes(block);
                    Array.Copy(blockBytes, 0, counter, 8, 8);
                    _Encryptor.TransformBlock(counter, 0, 16, _KeyStream, 0);
                    _KeyStreamBlock = block;
                }

                buffer[offset + i] ^= _KeyStream[_Position % 16];
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Only the bytes actually read are transformed, so _Position advances exactly as far
            // as the inner stream did.
            int read = _Inner.Read(buffer, offset, count);
            Transform(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The data is transformed in a copy, so the caller's buffer keeps its plain bytes.
            var copy = new byte[count];
            Array.Copy(buffer, offset, copy, 0, count);
            Transform(copy, 0, count);
            _Inner.Write(copy, 0, count);
        }

        public override bool CanRead => _Inner.CanRead;

        public override bool CanSeek => _Inner.CanSeek;

        public override bool CanWrite => _Inner.CanWrite;

        public override long Length => _Inner.Length;

        public override long Position
        {
            get => _Position;
            // Setting Position goes through Seek, so the inner stream and the counter position
            // never drift apart.
            set => Seek(value, SeekOrigin.Begin);
        }

        public override void Flush() => _Inner.Flush();

        /// <summary>
        /// Moves within the container; the counter follows the position, so reading goes on decrypted from there.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin) => _Position = _Inner.Seek(offset, origin);

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Inner.Dispose();
                _Encryptor.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
