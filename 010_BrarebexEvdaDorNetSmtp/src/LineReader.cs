using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using JetBrains.Annotations;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Reads the lines of a mail from a stream. Lines end with CRLF or a single LF; the line break is
	/// not part of the returned line. <see cref="StreamPosition"/> is the offset in the stream of the
	/// next line, so parts of the stream can be addressed while reading.
	/// </summary>
	/// <remarks>
	/// The stream is not disposed with the reader, because mime parts keep referring to their bytes
	/// in it. The reader positions the stream itself before each read, so others may read the stream
	/// in between.
	/// </remarks>
	public sealed class LineReader : ILineReader
	{
		private const int DefaultCacheSize = 16 * 1024;

		private readonly Stream _Stream;
		private readonly Stack<Encoding> _Encodings = new Stack<Encoding>();
		private readonly MemoryStream _LineBuffer = new MemoryStream();

		private byte[] _Cache;
		private long _CacheStart;
		private int _CacheLength;
		private long _Position;
		private bool _EndOfStreamReached;

		private long _SavedPosition;
		private bool _SavedLastLineReadEndsWithLineBreak;

		/// <summary>
		/// Initializes a new instance of the <see cref="LineReader"/> class that reads from the current position of <paramref name="stream"/>.
		/// </summary>
		/// <param name="stream">The stream to read.</param>
		public LineReader([NotNull] Stream stream)
		{
			_Stream = stream ?? throw new ArgumentNullException(nameof(stream));
			if (!stream.CanRead)
			{
				throw new ArgumentException("The stream cannot be read.", nameof(stream));
			}

			_Cache = new byte[DefaultCacheSize];
			_Position = stream.CanSeek ? stream.Position : 0;
			_CacheStart = _Position;
			_SavedPosition = _Position;
		}

		/// <inheritdoc />
		public int CacheSize
		{
			get => _Cache.Length;
			set
			{
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				if (value == _Cache.Length)
				{
					return;
				}

				var cache = new byte[value];
				int keep = Math.Min(value, _CacheLength);
				Array.Copy(_Cache, 0, cache, 0, keep);
				_Cache = cache;
				_CacheLength = keep;
			}
		}

		/// <inheritdoc />
		public long StreamPosition
		{
			get => _Position;
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				if (value != _Position && !_Stream.CanSeek && (value < _CacheStart || value > _CacheStart + _CacheLength))
				{
					throw new NotSupportedException("The position of a stream that cannot seek can only be moved within the read cache.");
				}

				_Position = value;
				_EndOfStreamReached = false;
			}
		}

		/// <inheritdoc />
		public Stream Stream => _Stream;

		/// <inheritdoc />
		public bool LastLineReadEndsWithLineBreak { get; private set; }

		/// <inheritdoc />
		public bool NonAsciiCharactersoccurred { get; private set; }

		/// <summary>
		/// Gets the line ending of the first line that ended with a line break.
		/// </summary>
		public LineEndingType LineEndingType { get; private set; }

		/// <summary>
		/// Gets whether the line read last ends with a line break; for this reader the same as <see cref="LastLineReadEndsWithLineBreak"/>.
		/// </summary>
		public bool CurrentLineEndsWithLineBreak => LastLineReadEndsWithLineBreak;

		/// <summary>
		/// Gets the length of the line break of the line read last: 2 for CRLF, 1 for LF and 0 for none.
		/// </summary>
		internal int LastLineBreakLength { get; private set; }

		/// <inheritdoc />
		public string ReadLine()
		{
			_LineBuffer.SetLength(0);
			bool hasData = false;
			int lineBreakLength = 0;

			while (true)
			{
				if (!EnsureCacheHasData())
				{
					break;
				}

				hasData = true;
				int index = (int)(_Position - _CacheStart);
				int end = _CacheLength;
				int lineFeed = Array.IndexOf(_Cache, (byte)10, index, end - index);

				if (lineFeed < 0)
				{
					_LineBuffer.Write(_Cache, index, end - index);
					_Position += end - index;
					continue;
				}

				_LineBuffer.Write(_Cache, index, lineFeed - index);
				_Position += lineFeed - index + 1;
				lineBreakLength = 1;
				break;
			}

			if (!hasData)
			{
				return null;
			}

			byte[] buffer = _LineBuffer.GetBuffer();
			int length = (int)_LineBuffer.Length;
			if (lineBreakLength == 1 && length > 0 && buffer[length - 1] == 13)
			{
				length--;
				lineBreakLength = 2;
			}

			LastLineReadEndsWithLineBreak = lineBreakLength > 0;
			LastLineBreakLength = lineBreakLength;
			if (LineEndingType == LineEndingType.Unknown && lineBreakLength > 0)
			{
				LineEndingType = lineBreakLength == 2 ? LineEndingType.CrLf : LineEndingType.Lf;
			}

			return Decode(buffer, length);
		}

		/// <inheritdoc />
		public bool HasMoreData()
		{
			return EnsureCacheHasData();
		}

		/// <summary>
		/// This reader has no boundaries, so its content always ends at the end of the stream; there
		/// is no start offset to reset.
		/// </summary>
		public void ResetStartOffset()
		{
		}

		/// <inheritdoc />
		public void SetEncoding([NotNull] Encoding encoding)
		{
			_Encodings.Push(encoding ?? throw new ArgumentNullException(nameof(encoding)));
		}

		/// <inheritdoc />
		public void RevertEncoding()
		{
			if (_Encodings.Count > 0)
			{
				_Encodings.Pop();
			}
		}

		/// <inheritdoc />
		public void ResetNonAsciiDetectionFlag()
		{
			NonAsciiCharactersoccurred = false;
		}

		/// <inheritdoc />
		public void RecordPosition()
		{
			_SavedPosition = _Position;
			_SavedLastLineReadEndsWithLineBreak = LastLineReadEndsWithLineBreak;
		}

		/// <inheritdoc />
		public void SeekToSavedPosition()
		{
			StreamPosition = _SavedPosition;
			LastLineReadEndsWithLineBreak = _SavedLastLineReadEndsWithLineBreak;
		}

		/// <inheritdoc />
		public int ReadContentAsBytes(byte[] buffer, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}

			if (count < 0 || count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(count));
			}

			int total = 0;
			while (total < count && EnsureCacheHasData())
			{
				int index = (int)(_Position - _CacheStart);
				int take = Math.Min(count - total, _CacheLength - index);
				Array.Copy(_Cache, index, buffer, total, take);
				_Position += take;
				total += take;
			}

			return total;
		}

		/// <summary>
		/// The stream belongs to the caller and stays open.
		/// </summary>
		public void Dispose()
		{
			_Cache = Array.Empty<byte>();
			_CacheLength = 0;
			_CacheStart = _Position;
		}

		/// <summary>
		/// Makes sure the cache holds the byte at the current position. Returns false at the end of the stream.
		/// </summary>
		private bool EnsureCacheHasData()
		{
			if (_Position >= _CacheStart && _Position < _CacheStart + _CacheLength)
			{
				return true;
			}

			if (_EndOfStreamReached && _Position >= _CacheStart + _CacheLength)
			{
				return false;
			}

			if (_Cache.Length == 0)
			{
				throw new ObjectDisposedException(nameof(LineReader));
			}

			if (_Stream.CanSeek)
			{
				if (_Position >= _Stream.Length)
				{
					_EndOfStreamReached = true;
					return false;
				}

				_Stream.Seek(_Position, SeekOrigin.Begin);
			}
			else if (_Position != _CacheStart + _CacheLength)
			{
				throw new NotSupportedException("A stream that cannot seek can only be read forward.");
			}

			int read = 0;
			int count;
			while (read < _Cache.Length && (count = _Stream.Read(_Cache, read, _Cache.Length - read)) > 0)
			{
				read += count;
				if (_Stream.CanSeek)
				{
					break;
				}
			}

			_CacheStart = _Position;
			_CacheLength = read;

			if (read == 0)
			{
				_EndOfStreamReached = true;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decodes a line with the encoding set last. Without one, ASCII lines are read as ASCII and
		/// lines with 8 bit bytes as UTF-8 if they are valid UTF-8, else with <see cref="MimePart.FallbackSourceEncoding"/>.
		/// </summary>
		private string Decode(byte[] buffer, int length)
		{
			bool hasNonAscii = false;
			for (int i = 0; i < length; i++)
			{
				if (buffer[i] > 127)
				{
					hasNonAscii = true;
					break;
				}
			}

			if (hasNonAscii)
			{
				NonAsciiCharactersoccurred = true;
			}

			if (_Encodings.Count > 0)
			{
				return _Encodings.Peek().GetString(buffer, 0, length);
			}

			if (!hasNonAscii)
			{
				return Encoding.ASCII.GetString(buffer, 0, length);
			}

			try
			{
				return StrictUtf8.GetString(buffer, 0, length);
			}
			catch (DecoderFallbackException)
			{
				return MimePart.FallbackSourceEncoding.GetString(buffer, 0, length);
			}
		}

		private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);
	}
}
