/*
 * Enumerates inline attachment encodings: none, uuencoding, or BinHex 4.
 */
namespace Brarebex.EvdaDor.Net.Smtp
{
	internal enum InlineAttachmentType
	{
		/// <summary>
		/// Default zero value, used when no inline encoding applies.
		/// </summary>
		None,
		UUEncoding,
		BinHex4
	}
}
