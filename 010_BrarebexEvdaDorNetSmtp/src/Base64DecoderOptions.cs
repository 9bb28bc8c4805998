using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Controls how NSP handles invalid Base64 encodings. When in the middle of a message a pontentionally broken
	/// Base64 encoded message is encountered this message can either be dropped, discarded, stored as it is or
	/// decoded.
	/// </summary>
	public static class Base64DecoderOptions
	{
		/// <summary>
		/// Controls how NSP handles Base64 encoded content parts with an invalid length (not multiple of 4).
		/// </summary>
		public static InvalidBase64LengthHandling InvalidBase64LengthHandling { get; set; } = InvalidBase64LengthHandling.ThrowException;

		/// <summary>
		/// Controls how many invalid Base64 characters will be ignored before recognizing the encoding as invalid.
		/// </summary>
		public static int InvalidBase64CharacterThreshold { get; set; } = 20;
	}
}
