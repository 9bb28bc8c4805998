using System;
using System.IO;
using JetBrains.Annotations;

namespace Brarebex.Asn1
{
	/// <summary>
	/// Reads single elements of DER encoded ASN.1 data (ITU-T X.690) from a <see cref="BinaryReader" />.
	/// </summary>
	internal static class DerReader
	{
		public const byte IntegerTag = 0x02;
		public const byte OctetStringTag = 0x04;
		public const byte SequenceTag = 0x30;

		/// <summary>
		/// Reads the tag of the next element without consuming it.
		/// </summary>
		public static byte PeekTag([NotNull] BinaryReader reader)
		{
			var stream = reader.BaseStream;
			if (!stream.CanSeek)
			{
				throw new NotSupportedException("Peeking at an ASN.1 tag needs a seekable stream.");
			}

			var position = stream.Position;
			var tag = ReadByte(reader);
			stream.Position = position;
			return tag;
		}

		/// <summary>
		/// Reads one element with the expected tag and returns its contents.
		/// </summary>
		/// <exception cref="InvalidDataException">The element has another tag, is truncated or has an invalid length.</exception>
		public static byte[] ReadElement([NotNull] BinaryReader reader, byte expectedTag)
		{
			var tag = ReadByte(reader);
			if (tag != expectedTag)
			{
				throw new InvalidDataException($"Expected ASN.1 tag 0x{expectedTag:X2}, found 0x{tag:X2}.");
			}

			var length = ReadLength(reader);
			var contents = reader.ReadBytes(length);
			if (contents.Length != length)
			{
				throw new InvalidDataException("The ASN.1 element is truncated.");
			}

			return contents;
		}

		/// <summary>
		/// Reads a SEQUENCE and returns a reader over its contents.
		/// </summary>
		public static BinaryReader ReadSequence([NotNull] BinaryReader reader)
		{
			return new BinaryReader(new MemoryStream(ReadElement(reader, SequenceTag), false));
		}

		/// <summary>
		/// Reads a non-negative INTEGER as an unsigned big-endian number without leading zero bytes.
		/// </summary>
		public static byte[] ReadUnsignedInteger([NotNull] BinaryReader reader)
		{
			var contents = ReadElement(reader, IntegerTag);
			if (contents.Length == 0)
			{
				throw new InvalidDataException("The ASN.1 integer is empty.");
			}

			if ((contents[0] & 0x80) != 0)
			{
				throw new InvalidDataException("The ASN.1 integer is negative.");
			}

			var start = 0;
			while (start < contents.Length - 1 && contents[start] == 0)
			{
				start++;
			}

			if (start == 0)
			{
				return contents;
			}

			var result = new byte[contents.Length - start];
			Buffer.BlockCopy(contents, start, result, 0, result.Length);
			return result;
		}

		private static int ReadLength(BinaryReader reader)
		{
			int first = ReadByte(reader);
			if (first < 0x80)
			{
				return first;
			}

			var count = first & 0x7F;
			if (count == 0 || count > 4)
			{
				throw new InvalidDataException("The ASN.1 length is indefinite or too large.");
			}

			long length = 0;
			for (var i = 0; i < count; i++)
			{
				length = (length << 8) | ReadByte(reader);
			}

			if (length > int.MaxValue)
			{
				throw new InvalidDataException("The ASN.1 length is too large.");
			}

			return (int)length;
		}

		private static byte ReadByte(BinaryReader reader)
		{
			try
			{
				return reader.ReadByte();
			}
			catch (EndOfStreamException ex)
			{
				throw new InvalidDataException("The ASN.1 data ends unexpectedly.", ex);
			}
		}
	}
}
