using JetBrains.Annotations;

using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.EvdaDor.Mime
{
	/// <summary>
	/// Compares the mime types of files and content filter rules.
	/// </summary>
	public static class MimeTypes
	{
		/// <summary>
		/// Determines whether <paramref name="mimeType"/> is of the <paramref name="expected"/> mime type.
		/// The comparison follows <see cref="MediaTypes.IsOfMediaType"/>; a "*" on either side matches any type or subtype.
		/// </summary>
		public static bool IsMimeType([CanBeNull] string mimeType, [CanBeNull] string expected)
		{
			return MediaTypes.IsOfMediaType(mimeType, expected);
		}
	}
}
