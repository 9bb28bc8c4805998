using System.Text;

namespace Brarebex
{
	/// <summary>
	/// Extension methods for byte arrays.
	/// </summary>
	public static class ByteArrayExtension
	{
		private const string HexDigits = "0123456789ABCDEF";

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

			var builder = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
			{
				builder.Append(HexDigits[b >> 4]);
				builder.Append(HexDigits[b & 0x0F]);
			}

			return builder.ToString();
		}
	}
}
