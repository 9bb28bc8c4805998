// Stand-in for SQL Server (see README): reads the little-endian data of a TDS message a client sent.
using System;
using System.IO;
using System.Text;

namespace SqlServer.Tds
{
    /// <summary>Reads a whole TDS message (the packets' data joined) from its start.</summary>
    public sealed class TdsReader
    {
        private readonly byte[] _Data;

        public TdsReader(byte[] data, int position = 0)
        {
            _Data = data;
            Position = position;
        }

        public int Position { get; set; }

        public int Remaining => _Data.Length - Position;

        public bool AtEnd => Position >= _Data.Length;

        private void Need(int count)
        {
            if (count < 0 || Position + count > _Data.Length)
                throw new InvalidDataException("The TDS message ends early.");
        }

        public byte Byte()
        {
            Need(1);
            return _Data[Position++];
        }

        public byte Peek()
        {
            Need(1);
            return _Data[Position];
        }

        public byte[] Bytes(int count)
        {
            Need(count);
            var result = new byte[count];
            Buffer.BlockCopy(_Data, Position, result, 0, count);
            Position += count;
            return result;
        }

        public void Skip(int count)
        {
            Need(count);
            Position += count;
        }

        public ushort UInt16()
        {
            Need(2);
            var value = (ushort)(_Data[Position] | (_Data[Position + 1] << 8));
            Position += 2;
            return value;
        }

        public ushort UInt16BigEndian()
        {
            Need(2);
            var value = (ushort)((_Data[Position] << 8) | _Data[Position + 1]);
            Position += 2;
            return value;
        }

        public int Int32()
        {
            Need(4);
            var value = BitConverter.ToInt32(_Data, Position);
            Position += 4;
            return value;
        }

        public uint UInt32() => unchecked((uint)Int32());

        public long Int64()
        {
            Need(8);
            var value = BitConverter.ToInt64(_Data, Position);
            Position += 8;
            return value;
        }

        /// <summary>UCS-2 text of the given number of characters.</summary>
        public string Unicode(int characters) => Encoding.Unicode.GetString(Bytes(characters * 2));

        public string BVarChar() => Unicode(Byte());

        public string UsVarChar() => Unicode(UInt16());

        public byte[] BVarByte() => Bytes(Byte());

        /// <summary>A PLP value: null, or its chunks joined.</summary>
        public byte[] Plp()
        {
            var total = Int64();
            if (total == -1)
                return null;
            var result = new MemoryStream(total > 0 ? (int)Math.Min(total, int.MaxValue) : 256);
            while (true)
            {
                var chunk = Int32();
                if (chunk == 0)
                    break;
                Need(chunk);
                result.Write(_Data, Position, chunk);
                Position += chunk;
            }
            return result.ToArray();
        }
    }
}
