// Stand-in for SQL Server (see README): the bytes of a TDS message the server sends, built in memory.
using System;
using System.IO;
using System.Text;

namespace SqlServer.Tds
{
    /// <summary>A growing buffer of little-endian TDS data: a whole response message before it is cut into packets.</summary>
    public sealed class TdsWriter
    {
        private readonly MemoryStream _Stream = new MemoryStream();

        public int Length => (int)_Stream.Length;

        public byte[] ToArray() => _Stream.ToArray();

        public void Byte(byte value) => _Stream.WriteByte(value);

        public void Bytes(byte[] value) => _Stream.Write(value, 0, value.Length);

        public void Bytes(byte[] value, int offset, int count) => _Stream.Write(value, offset, count);

        public void UInt16(int value)
        {
            Byte((byte)value);
            Byte((byte)(value >> 8));
        }

        public void Int32(int value)
        {
            UInt16(value);
            UInt16(value >> 16);
        }

        public void Int64(long value)
        {
            Int32((int)value);
            Int32((int)(value >> 32));
        }

        public void UInt16BigEndian(int value)
        {
            Byte((byte)(value >> 8));
            Byte((byte)value);
        }

        /// <summary>A string with a one-byte length in characters (B_VARCHAR).</summary>
        public void BVarChar(string value)
        {
            value = value ?? string.Empty;
            if (value.Length > 255)
                value = value.Substring(0, 255);
            Byte((byte)value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>A string with a two-byte length in characters (US_VARCHAR).</summary>
        public void UsVarChar(string value)
        {
            value = value ?? string.Empty;
            if (value.Length > 65535)
                value = value.Substring(0, 65535);
            UInt16(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>Bytes with a one-byte length (B_VARBYTE).</summary>
        public void BVarByte(byte[] value)
        {
            value = value ?? Array.Empty<byte>();
            Byte((byte)value.Length);
            Bytes(value);
        }

        /// <summary>A value of a PLP type (the max types and xml): total length, one chunk, terminator; null as all ones.</summary>
        public void Plp(byte[] value)
        {
            if (value == null)
            {
                Int64(-1);
                return;
            }
            Int64(value.Length);
            if (value.Length > 0)
            {
                Int32(value.Length);
                Bytes(value);
            }
            Int32(0);
        }

        /// <summary>Overwrites two bytes written earlier (a token's length or a DONE status).</summary>
        public void PatchUInt16(int position, int value)
        {
            var end = _Stream.Position;
            _Stream.Position = position;
            UInt16(value);
            _Stream.Position = end;
        }

        public int ReadUInt16At(int position)
        {
            var buffer = _Stream.GetBuffer();
            return buffer[position] | (buffer[position + 1] << 8);
        }
    }
}
