using System;

namespace Brarebex
{
	/// <summary>
	/// Extension methods for byte arrays.
	/// </summary>
	public static class ByteArrayExtension
	{
		/// <summary>
		/// Formats the bytes as upper-case hexadecimal digits without separators, e.g. { 0x0A, 0xFF } gives "0AFF".
		/// A null array gives an empty string.
		/// </summary>
		public static string ToHexString(this byte[] data)
		{
			if (data == null)
			{
				return string.Empty;
			}

			return BitConverter.ToString(data).Replace("-", string.Empty);
		}
	}
}
