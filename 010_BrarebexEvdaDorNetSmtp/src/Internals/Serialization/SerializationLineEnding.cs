using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp.Internals.Serialization
{
	/// <summary>
	/// Chooses the line break used when a mime part is written.
	/// </summary>
	internal static class SerializationLineEnding
	{
		/// <summary>
		/// Mail is written with CRLF. Only for signature validation the line ending found when the part
		/// was parsed is kept, because a signature may not verify with other line endings.
		/// </summary>
		public static LineEndingType Select(SerializationOptions serializationOptions, LineEndingType original)
		{
			return serializationOptions.HasFlag(SerializationOptions.SerializeForSignatureValidation) && original != LineEndingType.Unknown
				? original
				: LineEndingType.CrLf;
		}
	}
}
