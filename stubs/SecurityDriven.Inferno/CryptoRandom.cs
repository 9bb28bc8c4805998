// Replacement for the SecurityDriven.Inferno library: SecurityDriven.Inferno.CryptoRandom, a
// System.Random whose values come from the cryptographic random number generator.
using System;
using System.Security.Cryptography;

namespace SecurityDriven.Inferno
{
    public class CryptoRandom : Random
    {
        private readonly RandomNumberGenerator _Generator = RandomNumberGenerator.Create();
        private readonly byte[] _Buffer = new byte[4];

        public CryptoRandom() : base(0)
        {
        }

        /// <summary>
        /// A non-negative value below int.MaxValue.
        /// </summary>
        public override int Next() => (int)(NextUInt32() & 0x7FFFFFFF) % int.MaxValue;

        public override int Next(int maxValue)
        {
            if (maxValue < 0) throw new ArgumentOutOfRangeException(nameof(maxValue));
            return Next(0, maxValue);
        }

        /// <summary>
        /// A value in [minValue, maxValue). Values above the largest multiple of the range are
        /// drawn again, so every result is equally likely.
        /// </summary>
        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException(nameof(minValue));
            if (minValue == maxValue) return minValue;

            ulong range = (ulong)((long)maxValue - minValue);
            ulong limit = (1UL << 32) - ((1UL << 32) % range);
            ulong value;
            do
            {
                value = NextUInt32();
            }
            while (value >= limit);

            return (int)(minValue + (long)(value % range));
        }

        public override double NextDouble() => (NextUInt32() >> 5) * (1.0 / (1U << 27));

        public override void NextBytes(byte[] buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            lock (_Generator)
            {
                _Generator.GetBytes(buffer);
            }
        }

        protected override double Sample() => NextDouble();

        private uint NextUInt32()
        {
            lock (_Generator)
            {
                _Generator.GetBytes(_Buffer);
                return BitConverter.ToUInt32(_Buffer, 0);
            }
        }
    }
}
