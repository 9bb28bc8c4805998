using System;
using System.IO;
using System.Text;

using JetBrains.Annotations;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Reads the lines of a multipart body from another reader and stops at the boundary lines of
	/// the multipart: <see cref="ReadLine"/> returns null at each boundary, and the next call
	/// continues with the first line after it. After the closing boundary the remaining lines (the
	/// epilogue) are passed through.
	/// </summary>
	/// <remarks>
	/// The line break in front of a boundary line belongs to the boundary (RFC 2046, section 5.1.1),
	/// so the line before a boundary is reported as ending without line break, and the content of a
	/// part ends before that line break.
	/// </remarks>
	public sealed class BoundLineReader : ILineReader
	{
		private readonly ILineReader _Inner;
		private readonly string _Delimiter;

		private ReaderState _State = ReaderState.Reading;
		private long _Position;
		private Line _Peeked;
		private bool _HasPeeked;
		private int _PreviousLineBreakLength;

		private long? _StartOffset;
		private long _BoundaryContentEnd;
		private long _PositionAfterBoundary;
		private long? _FinalBoundaryPosition;

		private int _Version;
		private int _SavedVersion = -1;
		private long _SavedPosition;
		private bool _SavedLastLineReadEndsWithLineBreak;

		/// <summary>
		/// Initializes a new instance of the <see cref="BoundLineReader"/> class.
		/// </summary>
		/// <param name="inner">The reader of the multipart body.</param>
		/// <param name="boundary">The boundary parameter of the multipart. Without one, no line is a boundary.</param>
		/// <exception cref="DuplicateMimeBoundaryException">An enclosing multipart uses the same boundary.</exception>
		public BoundLineReader([NotNull] ILineReader inner, [CanBeNull] string boundary)
		{
			_Inner = inner ?? throw new ArgumentNullException(nameof(inner));
			_Delimiter = string.IsNullOrEmpty(boundary) ? null : "--" + boundary;

			// With the same boundary twice, the inner multipart would end the outer one.
			for (var enclosing = inner as BoundLineReader; enclosing != null && _Delimiter != null; enclosing = enclosing._Inner as BoundLineReader)
			{
				if (string.Equals(enclosing._Delimiter, _Delimiter, StringComparison.Ordinal))
				{
					throw new DuplicateMimeBoundaryException(boundary);
				}
			}

			_Position = inner.StreamPosition;
		}

		private enum ReaderState
		{
			Reading,
			AtBoundary,
			Exhausted
		}

		/// <summary>
		/// Gets whether the closing boundary ("--boundary--") was read.
		/// </summary>
		public bool FinalBoundaryReached { get; private set; }

		/// <inheritdoc />
		public int CacheSize
		{
			get => _Inner.CacheSize;
			set => _Inner.CacheSize = value;
		}

		/// <summary>
		/// Gets or sets the position in the stream. At a boundary that ends a part whose start was
		/// marked with <see cref="ResetStartOffset"/>, this is the end of the part's content;
		/// otherwise it is the start of the next line to read.
		/// </summary>
		public long StreamPosition
		{
			get
			{
				switch (_State)
				{
					case ReaderState.AtBoundary:
						return _StartOffset.HasValue ? _BoundaryContentEnd : _PositionAfterBoundary;
					case ReaderState.Exhausted:
						return Math.Max(_StartOffset ?? long.MinValue, _Inner.StreamPosition);
					default:
						return _Position;
				}
			}
			set
			{
				_Version++;
				_HasPeeked = false;
				_Peeked = null;
				_Inner.StreamPosition = value;
				_Position = value;
				_State = ReaderState.Reading;
				_PreviousLineBreakLength = 0;
				FinalBoundaryReached = _FinalBoundaryPosition.HasValue && value >= _FinalBoundaryPosition.Value;
			}
		}

		/// <inheritdoc />
		public Stream Stream => _Inner.Stream;

		/// <inheritdoc />
		public bool LastLineReadEndsWithLineBreak { get; private set; }

		/// <inheritdoc />
		public bool NonAsciiCharactersoccurred { get; private set; }

		/// <inheritdoc />
		public LineEndingType LineEndingType => _Inner.LineEndingType;

		/// <summary>
		/// Gets whether the line read last from the body, a boundary line included, ends with a line break.
		/// </summary>
		public bool CurrentLineEndsWithLineBreak { get; private set; }

		/// <summary>
		/// Gets the length of the line break of the line returned last, 0 if it has none.
		/// </summary>
		internal int LastLineBreakLength { get; private set; }

		/// <inheritdoc />
		public string ReadLine()
		{
			if (_State == ReaderState.Exhausted)
			{
				return null;
			}

			_Version++;

			if (_State == ReaderState.AtBoundary)
			{
				// The next section begins; the start offset belonged to the part that ended.
				_State = ReaderState.Reading;
				_Position = _PositionAfterBoundary;
				_StartOffset = null;
			}

			Line line = TakeLine();
			if (line == null)
			{
				_State = ReaderState.Exhausted;
				return null;
			}

			if (!FinalBoundaryReached && IsBoundary(line.Text, out bool isFinal))
			{
				_BoundaryContentEnd = Math.Max(_StartOffset ?? line.Start, line.Start - _PreviousLineBreakLength);
				_PositionAfterBoundary = line.End;
				_PreviousLineBreakLength = 0;
				CurrentLineEndsWithLineBreak = line.EndsWithLineBreak;
				if (isFinal)
				{
					FinalBoundaryReached = true;
					_FinalBoundaryPosition = line.End;
				}

				_State = ReaderState.AtBoundary;
				return null;
			}

			_Position = line.End;
			bool endsWithLineBreak = line.EndsWithLineBreak;
			if (endsWithLineBreak && !FinalBoundaryReached)
			{
				Peek();
				if (_Peeked != null && IsBoundary(_Peeked.Text, out _))
				{
					endsWithLineBreak = false;
				}
			}

			LastLineReadEndsWithLineBreak = endsWithLineBreak;
			CurrentLineEndsWithLineBreak = endsWithLineBreak;
			LastLineBreakLength = endsWithLineBreak ? line.LineBreakLength : 0;
			_PreviousLineBreakLength = line.LineBreakLength;

			if (line.HasNonAsciiCharacters)
			{
				NonAsciiCharactersoccurred = true;
			}

			return line.Text;
		}

		/// <inheritdoc />
		public bool HasMoreData()
		{
			if (_State == ReaderState.Exhausted)
			{
				return false;
			}

			if (_HasPeeked)
			{
				return _Peeked != null;
			}

			return _Inner.HasMoreData();
		}

		/// <summary>
		/// Marks the current position as the start of the content of a part, so the part ends there at the latest.
		/// </summary>
		public void ResetStartOffset()
		{
			_StartOffset = StreamPosition;
		}

		/// <inheritdoc />
		public void SetEncoding(Encoding encoding)
		{
			DiscardPeekedLine();
			_Inner.SetEncoding(encoding);
		}

		/// <inheritdoc />
		public void RevertEncoding()
		{
			DiscardPeekedLine();
			_Inner.RevertEncoding();
		}

		/// <inheritdoc />
		public void ResetNonAsciiDetectionFlag()
		{
			NonAsciiCharactersoccurred = false;
		}

		/// <summary>
		/// Saves the position. A part that starts here has not had its start marked yet, so the start
		/// offset of the previous part is dropped.
		/// </summary>
		public void RecordPosition()
		{
			_StartOffset = null;
			_SavedVersion = _Version;
			_SavedPosition = StreamPosition;
			_SavedLastLineReadEndsWithLineBreak = LastLineReadEndsWithLineBreak;
		}

		/// <summary>
		/// Returns to the saved position. When nothing was read since it was saved, the reader stays
		/// where it is, a boundary it stands at included.
		/// </summary>
		public void SeekToSavedPosition()
		{
			if (_Version == _SavedVersion)
			{
				return;
			}

			StreamPosition = _SavedPosition;
			LastLineReadEndsWithLineBreak = _SavedLastLineReadEndsWithLineBreak;
			_SavedVersion = _Version;
		}

		/// <summary>
		/// Reads raw bytes from the current position of the body. Boundaries are not taken into account.
		/// </summary>
		public int ReadContentAsBytes(byte[] buffer, int count)
		{
			if (_State != ReaderState.Reading)
			{
				return 0;
			}

			DiscardPeekedLine();
			_Version++;
			int read = _Inner.ReadContentAsBytes(buffer, count);
			_Position = _Inner.StreamPosition;
			return read;
		}

		/// <summary>
		/// The inner reader belongs to the caller and stays open.
		/// </summary>
		public void Dispose()
		{
			_Peeked = null;
			_HasPeeked = false;
		}

		/// <summary>
		/// Gets the length of the line break of the line <paramref name="reader"/> read last.
		/// </summary>
		internal static int GetLastLineBreakLength(ILineReader reader)
		{
			switch (reader)
			{
				case LineReader lineReader:
					return lineReader.LastLineBreakLength;
				case BoundLineReader boundLineReader:
					return boundLineReader.LastLineBreakLength;
				default:
					return reader.LastLineReadEndsWithLineBreak ? (reader.LineEndingType == LineEndingType.Lf ? 1 : 2) : 0;
			}
		}

		private bool IsBoundary(string line, out bool isFinal)
		{
			isFinal = false;
			if (_Delimiter == null || line == null || !line.StartsWith(_Delimiter, StringComparison.Ordinal))
			{
				return false;
			}

			int index = _Delimiter.Length;
			if (line.Length >= index + 2 && line[index] == '-' && line[index + 1] == '-')
			{
				isFinal = true;
				index += 2;
			}

			// Only whitespace may follow the boundary (transport padding), so "--ab" is no boundary for "a".
			for (; index < line.Length; index++)
			{
				if (line[index] != ' ' && line[index] != '\t')
				{
					isFinal = false;
					return false;
				}
			}

			return true;
		}

		private Line TakeLine()
		{
			if (_HasPeeked)
			{
				_HasPeeked = false;
				Line line = _Peeked;
				_Peeked = null;
				return line;
			}

			return ReadFromInner();
		}

		private void Peek()
		{
			if (!_HasPeeked)
			{
				_Peeked = ReadFromInner();
				_HasPeeked = true;
			}
		}

		/// <summary>
		/// A line that was read ahead must be read again, e.g. with another encoding, so the inner
		/// reader is put back to the start of that line.
		/// </summary>
		private void DiscardPeekedLine()
		{
			if (!_HasPeeked)
			{
				return;
			}

			_HasPeeked = false;
			_Peeked = null;
			_Inner.StreamPosition = _Position;
		}

		private Line ReadFromInner()
		{
			long start = _Inner.StreamPosition;
			_Inner.ResetNonAsciiDetectionFlag();
			string text = _Inner.ReadLine();
			if (text == null)
			{
				return null;
			}

			return new Line(text, start, _Inner.StreamPosition, _Inner.LastLineReadEndsWithLineBreak, GetLastLineBreakLength(_Inner), _Inner.NonAsciiCharactersoccurred);
		}

		private sealed class Line
		{
			public Line(string text, long start, long end, bool endsWithLineBreak, int lineBreakLength, bool hasNonAsciiCharacters)
			{
				Text = text;
				Start = start;
				End = end;
				EndsWithLineBreak = endsWithLineBreak;
				LineBreakLength = lineBreakLength;
				HasNonAsciiCharacters = hasNonAsciiCharacters;
			}

			public string Text { get; }

			public long Start { get; }

			public long End { get; }

			public bool EndsWithLineBreak { get; }

			public int LineBreakLength { get; }

			public bool HasNonAsciiCharacters { get; }
		}
	}
}
