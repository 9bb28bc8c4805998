// Replacement for the SecurityDriven.Inferno library: SecurityDriven.Inferno.Kdf.SP800_108_Ctr,
// the key derivation in counter mode of NIST SP 800-108 with an HMAC as the pseudorandom function.
using System;
using System.IO;
using System.Security.Cryptography;

namespace SecurityDriven.Inferno.Kdf
{
    public static class SP800_108_Ctr
    {
        /// <summary>
        /// Fills <paramref name="derivedOutput"/> with K(1) || K(2) || ..., where
        /// K(i) = HMAC(key, [i]_32 || label || 0x00 || context || [L]_32) and L is the output length in bits.
        /// </summary>
        public static void DeriveKey(Func<HMAC> hmacFactory, byte[] key, byte[] label, byte[] context, byte[] derivedOutput)
        {
            if (hmacFactory == null) throw new ArgumentNullException(nameof(hmacFactory));
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (derivedOutput == null) throw new ArgumentNullException(nameof(derivedOutput));

            using (HMAC hmac = hmacFactory())
            {
                hmac.Key = key;

                uint bits = checked((uint)derivedOutput.Length * 8);
                int offset = 0;
                for (uint i = 1; offset < derivedOutput.Length; i++)
                {
                    var input = new MemoryStream();
                    WriteBigEndian(input, i);
                    if (label != null) input.Write(label, 0, label.Length);
                    input.WriteByte(0);
                    if (context != null) input.Write(context, 0, context.Length);
                    WriteBigEndian(input, bits);

                    byte[] k = hmac.ComputeHash(input.ToArray());
                    int count = Math.Min(k.Length, derivedOutput.Length - offset);
                    Buffer.BlockCopy(k, 0, derivedOutput, offset, count);
                    offset += count;
                }
            }
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }
    }
}
