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
	}
}
