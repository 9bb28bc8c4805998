using System;
using System.IO;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A mime part with binary content, e.g. an attachment. The content is kept decoded; it is
	/// transfer encoded again only when the part was created or changed, otherwise the received
	/// bytes are written.
	/// </summary>
	public class BinaryMimePart : MimePart, IBinaryReadable
	{
		private ClonableStream _Content;
		private bool _WasDowngradedTo7Bit;

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryMimePart"/> class with a copy of the given headers.
		/// </summary>
		/// <param name="headers">The headers of the part.</param>
		public BinaryMimePart([NotNull] SmtpHeaderCollection headers) : base(headers)
		{
		}

		/// <summary>
		/// Initializes an empty instance, used for cloning.
		/// </summary>
		protected BinaryMimePart()
		{
		}

		/// <summary>
		/// Gets the size of the decoded content.
		/// </summary>
		long IMimepartMetadata.Size => _Content?.Length ?? ContentSize.GetValueOrDefault();

		/// <inheritdoc />
		public override int? ContentSize => base.ContentSize ?? (int?)_Content?.Length;

		/// <inheritdoc />
		public override bool WasDowngradedTo7Bit => _WasDowngradedTo7Bit;

		/// <summary>
		/// Gets a new stream with the decoded content, positioned at its start. The caller disposes it.
		/// </summary>
		public ClonableStream GetContentStream()
		{
			if (_Content == null)
			{
				return MailStorage.Current.GetStorageStream(0);
			}

			var clone = (ClonableStream)_Content.Clone();
			clone.Seek(0, SeekOrigin.Begin);
			return clone;
		}

		/// <summary>
		/// Replaces the decoded content with the content of <paramref name="content"/>, read from its
		/// start. A <see cref="ClonableStream"/> is taken over and disposed with this part; any other
		/// stream is copied. The received bytes (<see cref="MimePart.RawContent"/>) are not changed.
		/// </summary>
		public void SetContentStream([NotNull] Stream content)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			ClonableStream newContent;
			if (content is ClonableStream clonableStream)
			{
				newContent = clonableStream;
			}
			else
			{
				newContent = MailStorage.Current.GetStorageStream(content.CanSeek ? content.Length : (long?)null);
				if (content.CanSeek)
				{
					content.Seek(0, SeekOrigin.Begin);
				}

				content.CopyTo(newContent);
			}

			newContent.Seek(0, SeekOrigin.Begin);
			if (!ReferenceEquals(newContent, _Content))
			{
				_Content?.Dispose();
			}

			_Content = newContent;
		}

		/// <summary>
		/// Creates a part for binary content. The type of the part follows the media type (see
		/// <see cref="MimePart.CreateMimePart(SmtpHeaderCollection)"/>) as long as it is a binary part,
		/// e.g. a <see cref="CmsMimePart"/> for "application/pkcs7-mime".
		/// </summary>
		/// <param name="content">The content, read from its current position.</param>
		/// <param name="transferEncoding">The transfer encoding used when the part is written.</param>
		/// <param name="mediaType">The media type of the content.</param>
		[NotNull]
		public static MimePart Create([NotNull] Stream content, TransferEncoding transferEncoding, [NotNull] string mediaType)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			var headers = new SmtpHeaderCollection
			{
				ContentType = new ContentTypeSmtpHeader(mediaType),
				TransferEncoding = transferEncoding
			};

			var mimePart = CreateMimePart(headers) as BinaryMimePart ?? new BinaryMimePart(headers);
			mimePart.LoadContent(content);
			return mimePart;
		}

		/// <summary>
		/// Creates a <see cref="BinaryMimePart"/> for binary content, whatever its media type.
		/// </summary>
		/// <param name="content">The content, read from its current position.</param>
		/// <param name="transferEncoding">The transfer encoding used when the part is written.</param>
		/// <param name="mediaType">The media type of the content.</param>
		/// <param name="filename">The file name, or null for a part without name.</param>
		/// <param name="isInline">True if the content is shown inside the mail, false for an attachment.</param>
		[NotNull]
		public static BinaryMimePart CreateDirect([NotNull] Stream content, TransferEncoding transferEncoding, [NotNull] string mediaType, [CanBeNull] string filename, bool isInline)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			if (mediaType == null)
			{
				throw new ArgumentNullException(nameof(mediaType));
			}

			var headers = new SmtpHeaderCollection
			{
				ContentType = filename.IsNullOrEmpty() ? new ContentTypeSmtpHeader(mediaType) : new ContentTypeSmtpHeader(mediaType, filename),
				TransferEncoding = transferEncoding,
				ContentDisposition = new ContentDispositionSmtpHeader(filename, isInline)
			};

			var mimePart = new BinaryMimePart(headers);
			mimePart.LoadContent(content);
			return mimePart;
		}

		/// <inheritdoc />
		protected internal override void Parse(ILineReader reader, int nestingLevel)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			var content = TransferEncodingTool.ReadContent(reader, Headers, false, out bool isBodyPresent, out byte[] sha256Hash, out _);
			IsBodyPresent = isBodyPresent;
			Sha256Hash = sha256Hash;
			_Content?.Dispose();
			_Content = content;
		}

		/// <inheritdoc />
		public override async Task<bool> SerializeContentAsync(Stream outputStream, SerializationOptions serializationOptions)
		{
			if (outputStream == null)
			{
				throw new ArgumentNullException(nameof(outputStream));
			}

			if (RawContent != null)
			{
				return await SerializeRawContent(outputStream);
			}

			if (_Content == null || _Content.Length == 0)
			{
				return IsBodyPresent;
			}

			using (var content = GetContentStream())
			using (var encoder = Encoder.GetBinaryEncoder(Headers.TransferEncoding, outputStream))
			{
				await encoder.EncodeAsync(content);
			}

			return true;
		}

		/// <summary>
		/// Content with 8 bit data is switched to Base64, so the part is written with 7 bit characters only.
		/// </summary>
		public override void DowngradeTo7Bit()
		{
			TransferEncoding transferEncoding = Headers.TransferEncoding;
			if (transferEncoding == TransferEncoding.Base64 || transferEncoding == TransferEncoding.QuotedPrintable)
			{
				return;
			}

			if ((transferEncoding == TransferEncoding.SevenBit || transferEncoding == TransferEncoding.Unknown) && !Has8BitData())
			{
				return;
			}

			Headers.TransferEncoding = TransferEncoding.Base64;
			RawContent = null;
			_WasDowngradedTo7Bit = true;
		}

		/// <inheritdoc />
		protected override MimePart CreateInstanceForCloning()
		{
			return new BinaryMimePart();
		}

		/// <inheritdoc />
		protected override void DeepClone(MimePart mimePart)
		{
			var binaryMimePart = (BinaryMimePart)mimePart;
			binaryMimePart._Content = (ClonableStream)_Content?.Clone();
			binaryMimePart._WasDowngradedTo7Bit = _WasDowngradedTo7Bit;

			base.DeepClone(mimePart);
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_Content?.Dispose();
				_Content = null;
			}
		}

		/// <summary>
		/// Copies the content from the current position of <paramref name="content"/>.
		/// </summary>
		private void LoadContent(Stream content)
		{
			var newContent = MailStorage.Current.GetStorageStream(content.CanSeek ? content.Length - content.Position : (long?)null);
			content.CopyTo(newContent);
			newContent.Seek(0, SeekOrigin.Begin);

			Sha256Hash = TransferEncodingTool.ComputeSha256Hash(newContent);
			IsBodyPresent = newContent.Length > 0;
			_Content?.Dispose();
			_Content = newContent;
		}

		private bool Has8BitData()
		{
			if (_Content == null)
			{
				return false;
			}

			using (var content = GetContentStream())
			{
				int value;
				while ((value = content.ReadByte()) >= 0)
				{
					if (value > 127)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
