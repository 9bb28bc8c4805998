using System;
using System.IO;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime.Detection;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// An image file that an html template refers to and that is attached to the mail with a Content-ID.
	/// </summary>
	public sealed class ImageReference
	{
		private string _Mimetype;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageReference"/> class.
		/// </summary>
		/// <param name="path">The full path of the image file.</param>
		/// <param name="contentId">The value of the Content-ID header, e.g. "&lt;image001@host&gt;".</param>
		public ImageReference([NotNull] string path, [NotNull] string contentId)
		{
			Path = path ?? throw new ArgumentNullException(nameof(path));
			ContentId = contentId ?? throw new ArgumentNullException(nameof(contentId));
		}

		/// <summary>
		/// Gets the full path of the image file.
		/// </summary>
		[NotNull]
		public string Path { get; }

		/// <summary>
		/// Gets the value of the Content-ID header the html refers to.
		/// </summary>
		[NotNull]
		public string ContentId { get; }

		/// <summary>
		/// Gets the file name of the image.
		/// </summary>
		[NotNull]
		public string Name => System.IO.Path.GetFileName(Path);

		/// <summary>
		/// Gets the media type of the image, detected from the content of the file the first time it is read.
		/// </summary>
		[NotNull]
		public string Mimetype
		{
			get
			{
				if (_Mimetype == null)
				{
					using (var stream = File.OpenRead(Path))
					{
						_Mimetype = MimeDetection.DetectMimeType(stream);
					}
				}

				return _Mimetype;
			}
		}

		/// <summary>
		/// Reads the image file into a new stream, positioned at its start. The caller owns the stream.
		/// </summary>
		[NotNull]
		public Stream GetContent()
		{
			var content = new ClonableHybridMemoryStream();
			try
			{
				using (var stream = File.OpenRead(Path))
				{
					stream.CopyTo(content);
				}

				content.Seek(0, SeekOrigin.Begin);
				return content;
			}
			catch
			{
				content.Dispose();
				throw;
			}
		}
	}
}
