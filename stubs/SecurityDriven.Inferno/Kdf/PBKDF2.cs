// Replacement for the SecurityDriven.Inferno library: SecurityDriven.Inferno.Kdf.PBKDF2, the
// password-based key derivation of RFC 2898 (PBKDF2) over any HMAC, not only HMAC-SHA1.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SecurityDriven.Inferno.Kdf
{
    public class PBKDF2 : DeriveBytes
    {
        private readonly HMAC _Hmac;
        private readonly byte[] _Salt;
        private readonly int _Iterations;

        private uint _BlockIndex;
        private byte[] _Block = new byte[0];
        private int _BlockOffset;

        /// <summary>
        /// Derives bytes from the UTF-8 bytes of <paramref name="password"/>, keying the HMAC made
        /// by <paramref name="hmacFactory"/>.
        /// </summary>
        public PBKDF2(Func<HMAC> hmacFactory, string password, byte[] salt, int iterations)
        {
            if (hmacFactory == null) throw new ArgumentNullException(nameof(hmacFactory));
            if (password == null) throw new ArgumentNullException(nameof(password));
            if (salt == null) throw new ArgumentNullException(nameof(salt));
            if (iterations < 1) throw new ArgumentOutOfRangeException(nameof(iterations));

            _Hmac = hmacFactory();
            _Hmac.Key = Encoding.UTF8.GetBytes(password);
            _Salt = (byte[])salt.Clone();
            _Iterations = iterations;
        }

        /// <summary>
        /// Returns the next <paramref name="cb"/> bytes of the derived stream; successive calls go on
        /// where the previous one ended.
        /// </summary>
        public override byte[] GetBytes(int cb)
        {
            if (cb <= 0) throw new ArgumentOutOfRangeException(nameof(cb));

            var result = new byte[cb];
            int offset = 0;
            while (offset < cb)
            {
                if (_BlockOffset == _Block.Length)
                {
                    _Block = ComputeBlock(++_BlockIndex);
                    _BlockOffset = 0;
                }

                int count = Math.Min(cb - offset, _Block.Length - _BlockOffset);
                Buffer.BlockCopy(_Block, _BlockOffset, result, offset, count);
                _BlockOffset += count;
                offset += count;
            }

            return result;
        }

        public override void Reset()
        {
            _BlockIndex = 0;
            _Block = new byte[0];
            _BlockOffset = 0;
        }

        /// <summary>
        /// T_i = U_1 xor ... xor U_c with U_1 = HMAC(salt || INT(i)) and U_j = HMAC(U_j-1).
        /// </summary>
        private byte[] ComputeBlock(uint index)
        {
            var first = new byte[_Salt.Length + 4];
            Buffer.BlockCopy(_Salt, 0, first, 0, _Salt.Length);
            first[_Salt.Length] = (byte)(index >> 24);
            first[_Salt.Length + 1] = (byte)(index >> 16);
            first[_Salt.Length + 2] = (byte)(index >> 8);
            first[_Salt.Length + 3] = (byte)index;

            byte[] u = _Hmac.ComputeHash(first);
            var block = (byte[])u.Clone();
            for (int i = 1; i < _Iterations; i++)
            {
                u = _Hmac.ComputeHash(u);
                for (int j = 0; j < block.Length; j++)
                {
                    block[j] ^= u[j];
                }
            }

            return block;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Hmac.Dispose();
                Array.Clear(_Block, 0, _Block.Length);
            }

            base.Dispose(disposing);
        }
    }
}
