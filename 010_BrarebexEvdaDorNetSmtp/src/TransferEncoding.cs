namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines the transfer encoding used for a mime body part.
	/// </summary>
	public enum TransferEncoding
	{
		/// <summary>
		/// Unable to determine.
		/// </summary>
		Unknown,

		/// <summary>
		/// The body part consists of 7 bit characters.
		/// </summary>
		SevenBit,

		/// <summary>
		/// The body part consists of 8 bit characters.
		/// </summary>
		EightBit,

		/// <summary>
		/// The body part is Quoted-Printable encoded according to RFC 2045.
		/// </summary>
		QuotedPrintable,

		/// <summary>
		/// The body part is Base64 encoded according to RFC 2045.
		/// </summary>
		Base64,

		/// <summary>
		/// The body part is binary data and is not encoded.
		/// </summary>
		Binary,

		/// <summary>
		/// The body part is uuencoded.
		/// </summary>
		UUEncode
	}
}
