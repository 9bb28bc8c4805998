using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Decodes the transfer encoded lines of a mime part and writes the result to an output stream.
	/// Lines are passed one by one to <see cref="Decode"/>; <see cref="Close"/> ends the content.
	/// </summary>
	internal abstract class Decoder : IDisposable
	{
		private readonly HashAlgorithm _HashAlgorithm;
		private bool _IsClosed;

		/// <summary>
		/// Initializes a new instance of the <see cref="Decoder"/> class.
		/// </summary>
		/// <param name="outputStream">The stream the decoded content is written to.</param>
		/// <param name="lineFilter">Lines for which the filter returns false are dropped. Null keeps every line.</param>
		/// <param name="hashAlgorithm">
		/// When set, everything written to <see cref="OutputStream"/> is hashed and the hash is
		/// available in <see cref="Sha256Hash"/> after <see cref="Close"/>. The decoder owns the algorithm.
		/// </param>
		protected Decoder([NotNull] Stream outputStream, [CanBeNull] Predicate<string> lineFilter, [CanBeNull] HashAlgorithm hashAlgorithm = null)
		{
			if (outputStream == null)
			{
				throw new ArgumentNullException(nameof(outputStream));
			}

			_HashAlgorithm = hashAlgorithm;
			OutputStream = hashAlgorithm != null ? new HashingStream(outputStream, hashAlgorithm) : outputStream;
			LineFilter = lineFilter ?? (_ => true);
			DetectedSourceEncoding = Encoding.ASCII;
			FallbackSourceEncoding = MimePart.FallbackSourceEncoding;
		}

		/// <summary>
		/// Gets the stream the decoded content is written to.
		/// </summary>
		protected Stream OutputStream { get; }

		/// <summary>
		/// Gets the filter that decides which lines are kept.
		/// </summary>
		protected Predicate<string> LineFilter { get; }

		/// <summary>
		/// Gets the encoding of the decoded text. It starts as the declared charset and changes to
		/// <see cref="FallbackSourceEncoding"/> when content declared as ASCII contains 8 bit characters.
		/// </summary>
		public Encoding DetectedSourceEncoding { get; protected set; }

		/// <summary>
		/// Gets or sets the encoding used for 8 bit content that is declared as ASCII.
		/// </summary>
		public Encoding FallbackSourceEncoding { get; set; }

		/// <summary>
		/// Gets the hash of the decoded content, or null if no hash was computed.
		/// </summary>
		public byte[] Sha256Hash { get; protected set; }

		/// <summary>
		/// Decodes one line of the transfer encoded content, without its line break.
		/// </summary>
		public abstract void Decode(string input);

		/// <summary>
		/// Ends the content: pending data is written and the hash is finished.
		/// </summary>
		public virtual void Close()
		{
			if (_IsClosed)
			{
				return;
			}

			_IsClosed = true;

			if (_HashAlgorithm != null)
			{
				_HashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
				Sha256Hash = _HashAlgorithm.Hash;
			}

			OutputStream.Flush();
		}

		/// <summary>
		/// Creates the decoder that turns transfer encoded lines into the bytes of the content.
		/// </summary>
		/// <param name="transferEncoding">The transfer encoding of the content.</param>
		/// <param name="contentType">The content type; its charset is used for content that is not transfer encoded.</param>
		/// <param name="outputStream">The stream the decoded bytes are written to.</param>
		/// <param name="fallbackSourceEncoding">The encoding used for 8 bit content declared as ASCII.</param>
		public static Decoder GetDecoder(TransferEncoding transferEncoding, [NotNull] ContentTypeSmtpHeader contentType, [NotNull] Stream outputStream, [NotNull] Encoding fallbackSourceEncoding)
		{
			if (contentType == null)
			{
				throw new ArgumentNullException(nameof(contentType));
			}

			Encoding encoding = contentType.ContentEncoding;
			Decoder decoder;
			switch (transferEncoding)
			{
				case TransferEncoding.Base64:
					decoder = new Base64Decoder(outputStream, null, encoding, SHA256.Create());
					break;
				case TransferEncoding.QuotedPrintable:
					decoder = new BinaryQuotedPrintableDecoder(outputStream, null, SHA256.Create());
					decoder.DetectedSourceEncoding = encoding;
					break;
				default:
					decoder = new PlainDecoder(outputStream, null, encoding, SHA256.Create());
					break;
			}

			decoder.FallbackSourceEncoding = fallbackSourceEncoding;
			return decoder;
		}

		/// <summary>
		/// Releases the hash algorithm. The output stream belongs to the caller and stays open.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_HashAlgorithm?.Dispose();
			}
		}

		/// <summary>
		/// Passes written bytes on to the inner stream and adds them to the hash.
		/// </summary>
		private sealed class HashingStream : Stream
		{
			private readonly Stream _Inner;
			private readonly HashAlgorithm _HashAlgorithm;

			public HashingStream(Stream inner, HashAlgorithm hashAlgorithm)
			{
				_Inner = inner;
				_HashAlgorithm = hashAlgorithm;
			}

			public override bool CanRead => false;

			public override bool CanSeek => false;

			public override bool CanWrite => true;

			public override long Length => _Inner.Length;

			public override long Position
			{
				get => _Inner.Position;
				set => throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				_HashAlgorithm.TransformBlock(buffer, offset, count, null, 0);
				_Inner.Write(buffer, offset, count);
			}

			public override void Flush() => _Inner.Flush();

			public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

			public override void SetLength(long value) => throw new NotSupportedException();
		}
	}
}
