using System;
using System.IO;

namespace Brarebex
{
	/// <summary>
	/// Writes the parts of versioned binary records; <see cref="BinaryReaderExtension"/> reads them back.
	/// </summary>
	public static class BinaryWriterExtension
	{
		/// <summary>
		/// Writes the format version of the record (a 32-bit integer).
		/// </summary>
		public static void WriteVersion(this BinaryWriter writer, int version)
		{
			writer.Write(version);
		}

		/// <summary>
		/// Writes a buffer as its length (a 32-bit integer) followed by its bytes.
		/// </summary>
		public static void WriteBuffer(this BinaryWriter writer, byte[] buffer)
		{
			writer.Write(buffer.Length);
			writer.Write(buffer);
		}

		/// <summary>
		/// Writes a flag telling whether the value is there, then the value if it is.
		/// </summary>
		public static void WriteOptional<T>(this BinaryWriter writer, T? value, Action<BinaryWriter, T> writeValue) where T : struct
		{
			writer.Write(value.HasValue);
			if (value.HasValue)
			{
				writeValue(writer, value.Value);
			}
		}

		/// <summary>
		/// Writes <paramref name="hasValue"/> as a flag, then the value if it is set; read back with
		/// <see cref="BinaryReaderExtension.ReadOptional{T}"/>.
		/// </summary>
		public static void WriteOptional<T>(this BinaryWriter writer, bool hasValue, T value, Action<BinaryWriter, T> writeValue)
		{
			writer.Write(hasValue);
			if (hasValue)
			{
				writeValue(writer, value);
			}
		}
	}
}
