using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A file embedded in the text of a mime part, e.g. with uuencoding or BinHex, instead of being
	/// a mime part of its own.
	/// </summary>
	public sealed class InlineAttachment : IMimepartMetadata
	{
		private readonly byte[] _Content;

		internal InlineAttachment([NotNull] string filename, [NotNull] string mediaType, [NotNull] byte[] content)
		{
			Filename = filename ?? throw new ArgumentNullException(nameof(filename));
			MediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
			_Content = content ?? throw new ArgumentNullException(nameof(content));
		}

		/// <summary>
		/// Gets the file name given in the embedding.
		/// </summary>
		public string Filename { get; }

		/// <summary>
		/// Gets the media type of the content.
		/// </summary>
		public string MediaType { get; }

		/// <summary>
		/// An embedded file is always an attachment.
		/// </summary>
		public bool IsAttachment => true;

		/// <summary>
		/// Gets the size of the decoded content.
		/// </summary>
		public long Size => _Content.LongLength;
	}
}
