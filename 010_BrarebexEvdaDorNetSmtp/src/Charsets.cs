namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines charsets we know of.
	/// </summary>
	public static class Charsets
	{
		/// <summary>
		/// Specifies the default charset, which is not set.
		/// </summary>
		public const string Default = null;

		/// <summary>
		/// Specifies the Ascii charset.
		/// </summary>
		public const string Ascii = "us-ascii";
	}
}
