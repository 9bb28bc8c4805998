using System;
using System.IO;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// An attachment with binary content, e.g. an image, sent Base64 encoded.
	/// </summary>
	public sealed class BinaryAttachment : Attachment
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAttachment"/> class. The content is read
		/// from its current position when the attachment is converted to a mime part.
		/// </summary>
		/// <param name="filename">The file name of the attachment.</param>
		/// <param name="content">The content.</param>
		/// <param name="mediaType">The media type of the content, e.g. "image/png".</param>
		/// <param name="isInline">True if the content is shown inside the mail, like an image the html body refers to.</param>
		public BinaryAttachment([CanBeNull] string filename, [NotNull] Stream content, [NotNull] string mediaType, bool isInline = true)
		{
			Content = content ?? throw new ArgumentNullException(nameof(content));
			MediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
			Filename = filename;
			IsInline = isInline;
		}

		/// <summary>
		/// Gets the content of the attachment.
		/// </summary>
		[NotNull]
		public Stream Content { get; }

		/// <summary>
		/// Gets the file name of the attachment.
		/// </summary>
		[CanBeNull]
		public string Filename { get; }

		/// <summary>
		/// Gets the media type of the content.
		/// </summary>
		[NotNull]
		public string MediaType { get; }

		/// <summary>
		/// Gets whether the content is shown inside the mail rather than offered as a file.
		/// </summary>
		public bool IsInline { get; }

		protected internal override Task<MimePart> ConvertToMimePart()
		{
			var mimePart = BinaryMimePart.CreateDirect(Content, TransferEncoding.Base64, MediaType, Filename, IsInline);
			// The headers set on the attachment complete those of the part; its own Content-Type and
			// Content-Disposition are kept.
			mimePart.Headers.Import(Headers, ContentTypeAndDispositionImportBehavior.KeepExisting);
			return Task.FromResult<MimePart>(mimePart);
		}
	}
}
