namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines how we handle the additional characters that may be appended to a base64 stream.
	/// </summary>
	public enum InvalidBase64LengthHandling
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// Unnecessary characters are ignored.
		/// </summary>
		IgnoreExtraCharacters,

		/// <summary>
		/// An <see cref="System.ArgumentException"/> is thrown.
		/// </summary>
		ThrowException
	}
}
