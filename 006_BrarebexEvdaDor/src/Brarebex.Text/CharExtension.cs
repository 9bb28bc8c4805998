namespace Brarebex.Text
{
	/// <summary>
	/// Extension methods for <see cref="char"/>.
	/// </summary>
	public static class CharExtension
	{
		/// <summary>
		/// Determines whether the character is a hexadecimal digit: 0-9, a-f or A-F.
		/// </summary>
		public static bool IsHexDigit(this char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
		}
	}
}
