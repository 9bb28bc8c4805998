using System;
using System.ComponentModel;
using System.IO;
using System.Text;

using JetBrains.Annotations;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Transfer encodes the content of a mime part and writes it to an output stream. The output
	/// ends without a line break; disposing the encoder writes what is still pending.
	/// </summary>
	internal abstract class Encoder : IDisposable
	{
		/// <summary>
		/// Quoted-printable and Base64 lines are at most 76 characters long (RFC 2045).
		/// </summary>
		internal const int MaxLineLength = 76;

		protected Encoder([NotNull] Stream outputStream)
		{
			OutputStream = outputStream ?? throw new ArgumentNullException(nameof(outputStream));
		}

		/// <summary>
		/// Gets the stream the encoded content is written to.
		/// </summary>
		protected Stream OutputStream { get; }

		/// <summary>
		/// Writes pending output. The output stream stays open.
		/// </summary>
		public virtual void Close()
		{
			OutputStream.Flush();
		}

		/// <summary>
		/// Creates the encoder for binary content.
		/// </summary>
		public static BinaryEncoder GetBinaryEncoder(TransferEncoding transferEncoding, [NotNull] Stream outputStream)
		{
			switch (transferEncoding)
			{
				case TransferEncoding.Base64:
					return new Base64Encoder(outputStream);
				case TransferEncoding.QuotedPrintable:
					return new QuotedPrintableBinaryEncoder(outputStream);
				default:
					return new PlainBinaryEncoder(outputStream);
			}
		}

		/// <summary>
		/// Creates the encoder for text that is written line by line.
		/// </summary>
		/// <param name="encoding">The charset the text is written in.</param>
		/// <param name="outputStream">The stream the encoded text is written to.</param>
		/// <param name="lineEndingType">The line break written between lines.</param>
		/// <param name="transferEncoding">The transfer encoding.</param>
		public static TextEncoder GetTextEncoder([NotNull] Encoding encoding, [NotNull] Stream outputStream, LineEndingType lineEndingType, TransferEncoding transferEncoding)
		{
			if (encoding == null)
			{
				throw new ArgumentNullException(nameof(encoding));
			}

			switch (transferEncoding)
			{
				case TransferEncoding.QuotedPrintable:
					return new QuotedPrintableEncoder(outputStream, lineEndingType, MaxLineLength, encoding, false);
				case TransferEncoding.Base64:
					return new Base64TextEncoder(outputStream, lineEndingType, encoding);
				case TransferEncoding.Unknown:
				case TransferEncoding.SevenBit:
				case TransferEncoding.EightBit:
				case TransferEncoding.Binary:
					return new PlainTextEncoder(outputStream, lineEndingType, encoding);
				default:
					throw new InvalidEnumArgumentException(nameof(transferEncoding), (int)transferEncoding, typeof(TransferEncoding));
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();
			}
		}
	}
}
