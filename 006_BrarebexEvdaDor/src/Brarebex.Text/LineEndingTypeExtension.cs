using System.ComponentModel;

namespace Brarebex.Text
{
	/// <summary>
	/// Extension methods for <see cref="LineEndingType"/>.
	/// </summary>
	public static class LineEndingTypeExtension
	{
		/// <summary>
		/// Gets the characters that end a line of the given type. An unknown line ending gives CRLF,
		/// the line ending of mail.
		/// </summary>
		public static string GetLineEnding(this LineEndingType lineEndingType)
		{
			switch (lineEndingType)
			{
				case LineEndingType.Unknown:
				case LineEndingType.CrLf:
					return "\r\n";
				case LineEndingType.Lf:
					return "\n";
				default:
					throw new InvalidEnumArgumentException(nameof(lineEndingType), (int)lineEndingType, typeof(LineEndingType));
			}
		}
	}
}
