using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.Text;
using Brarebex.EvdaDor.Net.Smtp.Internals.Serialization;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A mime part with text content, e.g. the plain text or html body of a mail. The content is kept
	/// as the decoded bytes in the charset of the part and read as text with <see cref="GetContentReader"/>.
	/// </summary>
	public class TextMimePart : MimePart
	{
		/// <summary>
		/// Lines longer than this need a transfer encoding (RFC 5322, section 2.1.1).
		/// </summary>
		private const int MaxUnencodedLineLength = 998;

		private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);

		private ClonableStream _Content;
		private Encoding _DetectedEncoding;
		private bool _IncreaseEntropy;
		private bool _WasDowngradedTo7Bit;

		/// <summary>
		/// Initializes a new instance of the <see cref="TextMimePart"/> class with a copy of the given headers.
		/// </summary>
		/// <param name="headers">The headers of the part.</param>
		protected internal TextMimePart([NotNull] SmtpHeaderCollection headers) : base(headers)
		{
		}

		/// <summary>
		/// Initializes an empty instance, used for cloning.
		/// </summary>
		protected TextMimePart()
		{
		}

		/// <summary>
		/// Gets the binary part this text part was made from, when binary content (e.g. an ASCII armored
		/// OpenPGP message) was turned into text with <see cref="CreateFromStream"/>; null otherwise.
		/// Its content is the original bytes.
		/// </summary>
		[CanBeNull]
		public BinaryMimePart OriginalMimePart { get; private set; }

		/// <summary>
		/// Gets the encoding of the text: the charset of the Content-Type. Content declared as ASCII
		/// that contains 8 bit characters is read as UTF-8 when it is valid UTF-8, else with the
		/// detected or the fallback encoding.
		/// </summary>
		[NotNull]
		public Encoding ContentEncoding
		{
			get
			{
				Encoding declared = Headers.ContentType.ContentEncoding;
				if (!Encoding.ASCII.Equals(declared))
				{
					return declared;
				}

				if (_DetectedEncoding == null)
				{
					_DetectedEncoding = DetectEncoding();
				}

				return _DetectedEncoding;
			}
		}

		/// <inheritdoc />
		public override int? ContentSize => base.ContentSize ?? (int?)_Content?.Length;

		/// <inheritdoc />
		public override bool WasDowngradedTo7Bit => _WasDowngradedTo7Bit;

		/// <summary>
		/// Creates a text part for a mail body.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="encoding">The charset the text is sent in.</param>
		/// <param name="textType">Plain text or html.</param>
		[NotNull]
		public static TextMimePart CreateFromString([NotNull] string text, [NotNull] Encoding encoding, TextType textType)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			if (encoding == null)
			{
				throw new ArgumentNullException(nameof(encoding));
			}

			byte[] content = encoding.GetBytes(text);
			var headers = new SmtpHeaderCollection
			{
				ContentType = new ContentTypeSmtpHeader(textType == TextType.Html ? "text/html" : "text/plain", encoding),
				TransferEncoding = IsSevenBitContent(content) ? TransferEncoding.SevenBit : TransferEncoding.QuotedPrintable
			};

			var mimePart = new TextMimePart(headers);
			mimePart.LoadContent(content);
			return mimePart;
		}

		/// <summary>
		/// Creates a text part from the content of a stream, read from its current position. Content of
		/// a media type other than text/* is kept as <see cref="OriginalMimePart"/> as well.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="mediaType">The media type of the part.</param>
		/// <param name="encoding">The charset of the content.</param>
		/// <param name="filename">The file name; with one, the part is an attachment.</param>
		[NotNull]
		public static TextMimePart CreateFromStream([NotNull] Stream content, [NotNull] string mediaType, [NotNull] Encoding encoding, [CanBeNull] string filename = null)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			if (mediaType == null)
			{
				throw new ArgumentNullException(nameof(mediaType));
			}

			if (encoding == null)
			{
				throw new ArgumentNullException(nameof(encoding));
			}

			byte[] bytes;
			using (var buffer = new MemoryStream())
			{
				content.CopyTo(buffer);
				bytes = buffer.ToArray();
			}

			TransferEncoding transferEncoding = IsSevenBitContent(bytes) ? TransferEncoding.SevenBit : TransferEncoding.QuotedPrintable;
			var headers = new SmtpHeaderCollection
			{
				ContentType = filename.IsNullOrEmpty() ? new ContentTypeSmtpHeader(mediaType, encoding) : new ContentTypeSmtpHeader(mediaType, encoding, null, filename),
				TransferEncoding = transferEncoding
			};

			if (filename.IsNotNullOrEmpty())
			{
				headers.ContentDisposition = new ContentDispositionSmtpHeader(filename, false);
			}

			var mimePart = new TextMimePart(headers);
			mimePart.LoadContent(bytes);

			if (!MediaTypes.IsOfMediaType(mediaType, "text/"))
			{
				using (var original = new MemoryStream(bytes, false))
				{
					mimePart.OriginalMimePart = BinaryMimePart.CreateDirect(original, transferEncoding, mediaType, filename, filename.IsNullOrEmpty());
				}
			}

			return mimePart;
		}

		/// <summary>
		/// Gets a reader for the text of the part. The caller disposes it.
		/// </summary>
		[NotNull]
		public virtual TextReader GetContentReader()
		{
			if (_Content == null)
			{
				return new StringReader(string.Empty);
			}

			return new StreamReader(GetBytes(), ContentEncoding, true);
		}

		/// <summary>
		/// Gets the text that is written when the part is serialized; by default the text of the part.
		/// </summary>
		[NotNull]
		protected virtual TextReader GetContentReaderForSerialization()
		{
			return GetContentReader();
		}

		/// <summary>
		/// Gets the decoded bytes of the content, as they were received or created, in a new stream
		/// positioned at its start. Returns false when the part has no content.
		/// </summary>
		public bool TryGetUnprocessedBinaryContent(out ClonableStream content)
		{
			if (_Content == null || _Content.Length == 0)
			{
				content = null;
				return false;
			}

			content = GetBytes();
			return true;
		}

		/// <summary>
		/// Makes the part be written quoted-printable with a random part of the characters that could
		/// be written literally encoded as well, so the encoded form differs on each serialization.
		/// The received bytes are no longer used for serialization.
		/// </summary>
		public void EnableHighEntropyOnSerialization()
		{
			_IncreaseEntropy = true;
			Headers.TransferEncoding = TransferEncoding.QuotedPrintable;
			RawContent = null;
		}

		/// <inheritdoc />
		protected internal override void Parse(ILineReader reader, int nestingLevel)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			var content = TransferEncodingTool.ReadContent(reader, Headers, true, out bool isBodyPresent, out byte[] sha256Hash, out Encoding detectedSourceEncoding);
			IsBodyPresent = isBodyPresent;
			Sha256Hash = sha256Hash;
			if (detectedSourceEncoding != null && !Encoding.ASCII.Equals(detectedSourceEncoding) && Encoding.ASCII.Equals(Headers.ContentType.ContentEncoding))
			{
				_DetectedEncoding = detectedSourceEncoding;
			}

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

			LineEndingType lineEndingType = SerializationLineEnding.Select(serializationOptions, LineEndingType);

			Encoding encoding = ContentEncoding;
			TransferEncoding transferEncoding = Headers.TransferEncoding;

			using (TextReader reader = GetContentReaderForSerialization())
			using (TextEncoder encoder = _IncreaseEntropy && transferEncoding == TransferEncoding.QuotedPrintable
					   ? new QuotedPrintableEncoder(outputStream, lineEndingType, Encoder.MaxLineLength, encoding, true)
					   : Encoder.GetTextEncoder(encoding, outputStream, lineEndingType, transferEncoding))
			{
				string line;
				while ((line = await reader.ReadLineAsync()) != null)
				{
					await encoder.EncodeLineAsync(line);
				}
			}

			return true;
		}

		/// <summary>
		/// Text with 8 bit characters or overlong lines is switched to quoted-printable, so the part is
		/// written with 7 bit characters only.
		/// </summary>
		public override void DowngradeTo7Bit()
		{
			TransferEncoding transferEncoding = Headers.TransferEncoding;
			if (transferEncoding == TransferEncoding.Base64 || transferEncoding == TransferEncoding.QuotedPrintable)
			{
				return;
			}

			if ((transferEncoding == TransferEncoding.SevenBit || transferEncoding == TransferEncoding.Unknown) && IsSevenBitContent(ReadAllBytes()))
			{
				return;
			}

			Headers.TransferEncoding = TransferEncoding.QuotedPrintable;
			RawContent = null;
			_WasDowngradedTo7Bit = true;
		}

		/// <inheritdoc />
		protected override MimePart CreateInstanceForCloning()
		{
			return new TextMimePart();
		}

		/// <inheritdoc />
		protected override void DeepClone(MimePart mimePart)
		{
			var textMimePart = (TextMimePart)mimePart;
			textMimePart._Content = (ClonableStream)_Content?.Clone();
			textMimePart._DetectedEncoding = _DetectedEncoding;
			textMimePart._IncreaseEntropy = _IncreaseEntropy;
			textMimePart._WasDowngradedTo7Bit = _WasDowngradedTo7Bit;
			textMimePart.OriginalMimePart = (BinaryMimePart)OriginalMimePart?.DeepClone();

			base.DeepClone(mimePart);
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_Content?.Dispose();
				_Content = null;
				OriginalMimePart?.Dispose();
				OriginalMimePart = null;
			}
		}

		private void LoadContent(byte[] bytes)
		{
			var content = MailStorage.Current.GetStorageStream(bytes.Length);
			content.Write(bytes, 0, bytes.Length);
			content.Seek(0, SeekOrigin.Begin);

			Sha256Hash = TransferEncodingTool.ComputeSha256Hash(content);
			IsBodyPresent = bytes.Length > 0;
			_Content?.Dispose();
			_Content = content;
		}

		private ClonableStream GetBytes()
		{
			var clone = (ClonableStream)_Content.Clone();
			clone.Seek(0, SeekOrigin.Begin);
			return clone;
		}

		private byte[] ReadAllBytes()
		{
			if (_Content == null)
			{
				return Array.Empty<byte>();
			}

			using (var content = GetBytes())
			using (var buffer = new MemoryStream())
			{
				content.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// Detects the encoding of content declared as ASCII: ASCII if it has no 8 bit characters,
		/// UTF-8 if it is valid UTF-8, else the detected single byte encoding or the fallback.
		/// </summary>
		private Encoding DetectEncoding()
		{
			byte[] bytes = ReadAllBytes();
			if (bytes.All(b => b < 128))
			{
				return Encoding.ASCII;
			}

			try
			{
				StrictUtf8.GetCharCount(bytes);
				return Encoding.UTF8;
			}
			catch (DecoderFallbackException)
			{
			}

			using (var stream = new MemoryStream(bytes, false))
			{
				if (this.TryDetectContentEncoding(stream, out Encoding detected) && !Encoding.ASCII.Equals(detected))
				{
					return detected;
				}
			}

			return FallbackSourceEncoding;
		}

		/// <summary>
		/// Content can be sent without transfer encoding when it has only 7 bit characters, no NUL and
		/// no line longer than 998 characters.
		/// </summary>
		private static bool IsSevenBitContent(byte[] content)
		{
			int lineLength = 0;
			foreach (byte b in content)
			{
				if (b > 127 || b == 0)
				{
					return false;
				}

				if (b == 10 || b == 13)
				{
					lineLength = 0;
				}
				else if (++lineLength > MaxUnencodedLineLength)
				{
					return false;
				}
			}

			return true;
		}
	}
}
