using System;
using System.IO;

namespace Brarebex
{
	/// <summary>
	/// Reads the parts of versioned binary records written with <see cref="BinaryWriterExtension"/>.
	/// </summary>
	public static class BinaryReaderExtension
	{
		public static int ReadVersion(this BinaryReader reader)
		{
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads a buffer written as its length followed by its bytes.
		/// </summary>
		public static byte[] ReadBuffer(this BinaryReader reader)
		{
			int length = reader.ReadInt32();
			byte[] buffer = reader.ReadBytes(length);
			if (buffer.Length != length)
			{
				throw new EndOfStreamException();
			}
			return buffer;
		}

		/// <summary>
		/// Reads the format version of the record and refuses versions newer than <paramref name="currentVersion"/> or below 1.
		/// </summary>
		/// <returns>The version read.</returns>
		/// <exception cref="InvalidDataException">The version is not supported.</exception>
		public static int EnsureVersion(this BinaryReader reader, int currentVersion)
		{
			int version = reader.ReadVersion();
			if (version < 1 || version > currentVersion)
			{
				throw new InvalidDataException($"The record has the unsupported version {version}.");
			}
			return version;
		}

		/// <summary>
		/// Reads a value written with <see cref="BinaryWriterExtension.WriteOptional{T}"/>: a flag, then the value if the flag is set.
		/// </summary>
		public static T ReadOptional<T>(this BinaryReader reader, Func<BinaryReader, T> readValue, T defaultValue)
		{
			return reader.ReadBoolean() ? readValue(reader) : defaultValue;
		}
	}
}
