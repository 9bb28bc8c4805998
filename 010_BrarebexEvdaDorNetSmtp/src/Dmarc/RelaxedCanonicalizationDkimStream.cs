/*
 * Writes bytes through to the base stream with the whitespace rules of DKIM relaxed body
 * canonicalization applied. Each run of spaces and tabs becomes one space, and a run directly
 * before CR is dropped. A run or a CR that ends one Write is held in flags, and the next Write or
 * Close settles it. Close adds a final CRLF when the output does not already end with one.
 */
using System;
using System.IO;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	internal sealed class RelaxedCanonicalizationDkimStream : SimpleCanonicalizationDkimStream
	{
		private readonly static byte[] _Crlf;

		/// <summary>
		/// Set when a whitespace run reached the end of a buffer without being written, so the next
		/// Write continues scanning that run.
		/// </summary>
		private bool _lastBlockEndedWithWhiteSpace;

		/// <summary>
		/// Set when whitespace and then a CR ended a buffer, so whether the CR starts a CRLF is
		/// decided by the next byte.
		/// </summary>
		private bool _lastBlockEndedWithPossibleCrlf;

		/// <summary>
		/// Close reads this to decide whether a final CRLF must be appended.
		/// </summary>
		private bool _crLfAtEnd;

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		static RelaxedCanonicalizationDkimStream()
		{
			RelaxedCanonicalizationDkimStream._Crlf = new byte[] { 13, 10 };
		}

		public RelaxedCanonicalizationDkimStream(Stream innerStream) : base(innerStream)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Flush();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Any held CR is written as a lone CR. Held whitespace is never written.
		/// </summary>
		public override void Close()
		{
			if (this._lastBlockEndedWithPossibleCrlf)
			{
				this.HandleCrlf(null, 0, 0);
			}
			if (!this._crLfAtEnd)
			{
				base.Write(RelaxedCanonicalizationDkimStream._Crlf, 0, RelaxedCanonicalizationDkimStream._Crlf.Length);
			}
			base.Close();
		}

		/// <summary>
		/// The position argument points just past a CR. A null buffer or a next byte other than LF
		/// emits a lone CR. Otherwise CRLF is emitted and the LF is consumed. The returned index is
		/// where scanning resumes.
		/// </summary>
		private int HandleCrlf(byte[] buffer, int offset, int position)
		{
			if (buffer == null || buffer[offset + position] != 10)
			{
				base.Write(new byte[] { 13 }, 0, 1);
				this._crLfAtEnd = false;
			}
			else
			{
				base.Write(RelaxedCanonicalizationDkimStream._Crlf, 0, RelaxedCanonicalizationDkimStream._Crlf.Length);
				position++;
				this._crLfAtEnd = true;
			}
			this._lastBlockEndedWithPossibleCrlf = false;
			return position;
		}

		private static bool IsWhiteSpace(byte[] buffer, int position)
		{
			if (buffer[position] == 32 || buffer[position] == 9)
			{
				return true;
			}
			return false;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotImplementedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotImplementedException();
		}

		public override void SetLength(long value)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Example: "a  b\r\n" writes "a", then one space, then "b\r\n". Input "a \r\n" writes
		/// "a\r\n".
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			int runLength = 0;
			int position = 0;
			if (this._lastBlockEndedWithPossibleCrlf)
			{
				position = this.HandleCrlf(buffer, offset, 0);
			}
			while (position < count)
			{
				if (!this._lastBlockEndedWithWhiteSpace)
				{
					while (position + runLength < count && !RelaxedCanonicalizationDkimStream.IsWhiteSpace(buffer, offset + position + runLength))
					{
						runLength++;
					}
					if (runLength > 0)
					{
						if (runLength >= 2)
						{
							// Only runs of two or more bytes update this flag.
							this._crLfAtEnd = buffer[offset + position + runLength - 2] == 13 && buffer[offset + position + runLength - 1] == 10;
						}
						base.Write(buffer, offset + position, runLength);
						position = position + runLength;
						runLength = 0;
					}
					if (position >= count)
					{
						break;
					}
				}
				while (position + runLength < count && RelaxedCanonicalizationDkimStream.IsWhiteSpace(buffer, offset + position + runLength))
				{
					runLength++;
				}
				// The run may continue in the next buffer, so it is not written yet.
				if (position + runLength >= count)
				{
					this._lastBlockEndedWithWhiteSpace = true;
					break;
				}
				else
				{
					position = position + runLength;
					runLength = 0;
					// Whitespace before a CR is dropped. Before anything else it becomes one
					// space.
					if (buffer[offset + position] != 13)
					{
						base.Write(new byte[] { 32 }, 0, 1);
					}
					else
					{
						position++;
						if (position >= count)
						{
							this._lastBlockEndedWithPossibleCrlf = true;
						}
						else
						{
							position = this.HandleCrlf(buffer, offset, position);
						}
					}
					this._lastBlockEndedWithWhiteSpace = false;
				}
			}
		}
	}
}
