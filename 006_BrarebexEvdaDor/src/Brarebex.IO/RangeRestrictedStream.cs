using System;
using System.IO;

namespace Brarebex.IO
{
	/// <summary>
	/// Reads at most a given number of bytes of another stream, from its current position.
	/// </summary>
	public sealed class RangeRestrictedStream : Stream
	{
		private readonly Stream _InnerStream;
		private readonly bool _OwnsInnerStream;
		private long _Remaining;

		/// <param name="innerStream">The stream read from.</param>
		/// <param name="length">How many bytes may be read.</param>
		/// <param name="ownsInnerStream">Whether disposing this stream disposes <paramref name="innerStream"/>.</param>
		public RangeRestrictedStream(Stream innerStream, long length, bool ownsInnerStream)
		{
			_InnerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
			_Remaining = length;
			Length = length;
			_OwnsInnerStream = ownsInnerStream;
		}

		public override bool CanRead => true;

		public override bool CanSeek => false;

		public override bool CanWrite => false;

		public override long Length { get; }

		public override long Position
		{
			get => Length - _Remaining;
			set => throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_Remaining <= 0)
			{
				return 0;
			}

			int read = _InnerStream.Read(buffer, offset, (int)Math.Min(count, _Remaining));
			_Remaining -= read;
			return read;
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();

		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing && _OwnsInnerStream)
			{
				_InnerStream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
