using System;
using System.IO;

using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.EvdaDor.Infrastructure.IO
{
	/// <summary>
	/// A read/write stream that keeps its content in memory while it is small and moves it to a
	/// temporary file, deleted when the stream is closed, once it grows beyond <see cref="MemoryThreshold"/>.
	/// </summary>
	public sealed class ClonableHybridMemoryStream : ClonableStream
	{
		/// <summary>
		/// Content up to this size is kept in memory.
		/// </summary>
		public const int MemoryThreshold = 16 * 1024 * 1024;

		private Stream _Inner;
		private bool _IsFileBacked;
		private bool _IsDisposed;

		/// <summary>
		/// Initializes a new, empty instance.
		/// </summary>
		public ClonableHybridMemoryStream() : this(0L)
		{
		}

		/// <summary>
		/// Initializes a new, empty instance with room for <paramref name="capacity"/> bytes. A
		/// negative capacity is ignored; a capacity above <see cref="MemoryThreshold"/> reserves the threshold.
		/// </summary>
		public ClonableHybridMemoryStream(long capacity)
		{
			_Inner = new MemoryStream((int)Math.Max(0, Math.Min(capacity, MemoryThreshold)));
		}

		/// <summary>
		/// Initializes a new instance that holds a copy of <paramref name="data"/>, positioned at its start.
		/// </summary>
		public ClonableHybridMemoryStream(byte[] data) : this(data?.LongLength ?? 0)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			Write(data, 0, data.Length);
			Position = 0;
		}

		public override bool CanRead => !_IsDisposed;

		public override bool CanSeek => !_IsDisposed;

		public override bool CanWrite => !_IsDisposed;

		public override long Length => Inner.Length;

		public override long Position
		{
			get => Inner.Position;
			set => Inner.Position = value;
		}

		private Stream Inner
		{
			get
			{
				if (_IsDisposed)
				{
					throw new ObjectDisposedException(nameof(ClonableHybridMemoryStream));
				}

				return _Inner;
			}
		}

		public override int Read(byte[] buffer, int offset, int count) => Inner.Read(buffer, offset, count);

		public override int ReadByte() => Inner.ReadByte();

		public override long Seek(long offset, SeekOrigin origin) => Inner.Seek(offset, origin);

		public override void SetLength(long value)
		{
			EnsureCapacity(value);
			Inner.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			EnsureCapacity(Inner.Position + count);
			Inner.Write(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			EnsureCapacity(Inner.Position + 1);
			Inner.WriteByte(value);
		}

		public override void Flush() => Inner.Flush();

		/// <summary>
		/// Copies the content into a new stream; the copy has the same position and is independent of this one.
		/// </summary>
		public override object Clone()
		{
			var clone = new ClonableHybridMemoryStream(Length);
			long position = Position;

			Position = 0;
			CopyTo(clone);
			Position = position;

			clone.Position = position;
			return clone;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_IsDisposed)
			{
				_IsDisposed = true;
				_Inner.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Moves the content to a temporary file when <paramref name="requiredLength"/> exceeds the memory threshold.
		/// </summary>
		private void EnsureCapacity(long requiredLength)
		{
			if (_IsFileBacked || requiredLength <= MemoryThreshold)
			{
				return;
			}

			var fileStream = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
			try
			{
				long position = _Inner.Position;
				_Inner.Position = 0;
				_Inner.CopyTo(fileStream);
				fileStream.Position = position;
			}
			catch
			{
				fileStream.Dispose();
				throw;
			}

			_Inner.Dispose();
			_Inner = fileStream;
			_IsFileBacked = true;
		}
	}
}
