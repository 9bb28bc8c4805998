namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// The line break bytes written by the encoders and decoders.
	/// </summary>
	internal static class Translator
	{
		/// <summary>
		/// CR LF, the line break of mail and of Windows.
		/// </summary>
		internal static readonly byte[] WindowsNewLineBuffer = { 13, 10 };

		/// <summary>
		/// A single LF.
		/// </summary>
		internal static readonly byte[] NonWindowsNewLineBuffer = { 10 };
	}
}
