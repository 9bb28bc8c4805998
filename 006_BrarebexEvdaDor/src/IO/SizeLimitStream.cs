using System;
using System.IO;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IO
{
	/// <summary>
	/// A write-only stream that passes at most a given number of bytes on to an inner stream and
	/// drops everything written after that.
	/// </summary>
	public sealed class SizeLimitStream : Stream
	{
		private readonly Stream _InnerStream;
		private readonly long _Limit;
		private long _Written;

		/// <summary>
		/// Initializes a new instance of the <see cref="SizeLimitStream"/> class.
		/// </summary>
		/// <param name="innerStream">The stream that receives the bytes. It is closed with this stream.</param>
		/// <param name="limit">The number of bytes passed on.</param>
		public SizeLimitStream([NotNull] Stream innerStream, long limit)
		{
			if (limit < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(limit));
			}

			_InnerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
			_Limit = limit;
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		/// <summary>
		/// Gets the number of bytes passed on so far.
		/// </summary>
		public override long Length => _Written;

		public override long Position
		{
			get => _Written;
			set => throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			long remaining = _Limit - _Written;
			if (remaining <= 0 || count <= 0)
			{
				return;
			}

			int toWrite = (int)Math.Min(count, remaining);
			_InnerStream.Write(buffer, offset, toWrite);
			_Written += toWrite;
		}

		public override void Flush() => _InnerStream.Flush();

		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_InnerStream.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
