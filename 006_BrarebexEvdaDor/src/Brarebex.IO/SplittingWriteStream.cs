/*
 * Mirrors every write into two underlying streams and counts the bytes written, and that count
 * doubles as the position; reading, seeking and length changes are refused.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.IO
{
	/// <summary>
	/// A write-only stream that writes everything to two streams, e.g. to the storage and to a
	/// local copy. Disposing it disposes both.
	/// </summary>
	public sealed class SplittingWriteStream : Stream
	{
		private readonly Stream _First;
		private readonly Stream _Second;
		/// <summary>
		/// Advances only after both writes return, so a write that throws leaves it unchanged, even
		/// if one stream has already taken the bytes.
		/// </summary>
		private long _Length;

		public SplittingWriteStream(Stream first, Stream second)
		{
			_First = first ?? throw new ArgumentNullException(nameof(first));
			_Second = second ?? throw new ArgumentNullException(nameof(second));
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		/// <summary>
		/// The number of bytes written so far.
		/// </summary>
		public override long Length => _Length;

		/// <summary>
		/// Reading the position gives the bytes written so far; setting it throws, because the
		/// stream cannot seek.
		/// </summary>
		public override long Position
		{
			get => _Length;
			set => throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The streams are written in order, so if the first throws, the second is not written.
			_First.Write(buffer, offset, count);
			_Second.Write(buffer, offset, count);
			_Length += count;
		}

		public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			// Both asynchronous writes run at once over the same buffer, so the caller must not
			// change the buffer until the returned task ends.
			await Task.WhenAll(_First.WriteAsync(buffer, offset, count, cancellationToken), _Second.WriteAsync(buffer, offset, count, cancellationToken));
			_Length += count;
		}

		public override void Flush()
		{
			_First.Flush();
			_Second.Flush();
		}

		public override Task FlushAsync(CancellationToken cancellationToken) => Task.WhenAll(_First.FlushAsync(cancellationToken), _Second.FlushAsync(cancellationToken));

		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The streams are disposed in order, so if the first throws, the second is not
				// disposed.
				_First.Dispose();
				_Second.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
