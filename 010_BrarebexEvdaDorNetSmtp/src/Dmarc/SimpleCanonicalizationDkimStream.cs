using System.IO;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// A write-only stream that applies the simple body canonicalization to a mail body before it is passed to the inner stream.
	/// Sequences of Crlfs are held back and only written when they are followed by other content. When the stream is closed, a single Crlf terminates the body.
	/// If a block ends with a <value>CR</value>, the decision about a possible Crlf is made when the next block is written.
	/// </summary>
	internal class SimpleCanonicalizationDkimStream : Stream
	{
		/// <summary>
		/// Carriage return byte. A trailing CR can be the first half of a Crlf split across two
		/// writes.
		/// </summary>
		private const byte CR = 13;
		private const byte LF = 10;

		private readonly Stream _InnerStream;
		private static readonly byte[] _Crlf = { CR, LF };
		private bool _LastBlockEndedWithPossibleCrlf;
		/// <summary>
		/// Number of Crlfs held back. They are written only when content follows, so trailing empty
		/// lines never reach the inner stream.
		/// </summary>
		private int _ConsecutiveCrlfs;

		public SimpleCanonicalizationDkimStream(Stream innerStream)
		{
			_InnerStream = innerStream;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Flush();

			base.Dispose(disposing);
		}

		public override void Close()
		{
			// Pending Crlfs are dropped and exactly one Crlf ends the body. For example,
			// "abc\r\n\r\n\r\n" becomes "abc\r\n".
			_InnerStream.Write(_Crlf, 0, _Crlf.Length);
			_InnerStream.Close();
		}

		public override void Flush()
		{
			_InnerStream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotImplementedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotImplementedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Blocks may split a Crlf at any byte. The state fields carry a trailing CR and the
		/// pending Crlf count into the next call.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			int runLength = 0;
			int position = 0;

			if (count == 0)
				return;

			// Test the beginning of the block for the LF that completes a Crlf, depending on the last block.
			if (_LastBlockEndedWithPossibleCrlf)
			{
				if (buffer[offset] == LF)
				{
					// The CR held from the previous block and this LF form one Crlf, which is
					// counted but not yet written.
					_ConsecutiveCrlfs++;
					// The first byte was handled against the carried-over CR, so scanning starts after
					// it.
					position = 1;
				}
				else
				{
					UnfoldPendingCrlfs();
					_InnerStream.Write(_Crlf, 0, 1);
				}

				_LastBlockEndedWithPossibleCrlf = false;
			}

			// The last byte is excluded because Crlf reads the byte after the given position.
			while (position < count - 1) // We treat the last character of a block as special, so we leave it out of the first loop.
			{
				// Step 1: Count consecutive Crlfs
				while (position + runLength < count - 1 && Crlf(buffer, offset + position + runLength))
				{
					// Skip the two bytes of the Crlf and count it.
					runLength += 2;
					_ConsecutiveCrlfs++;
				}

				// Step 2: Skip Crlfs, look out for non-Crlf sequences
				if (position + runLength >= count - 1)
					break;

				// Content follows, so the held Crlfs belong inside the body and must be written
				// before it.
				UnfoldPendingCrlfs();

				// position is now at the first not crlf character.
				position += runLength;
				runLength = 0;

				// Step 3: Look out for Crlfs
				while (position + runLength < count - 1 && !Crlf(buffer, offset + position + runLength))
				{
					// step ahead by exactly one byte (no two, because the Crlf might start at position of the next byte.)
					runLength++;
				}

				// Write out characters to next level
				if (runLength > 0)
					_InnerStream.Write(buffer, offset + position, runLength);

				position += runLength;
				runLength = 0;

				if (position + runLength == count)
					break;
			}

			// Write out the last character in a block if it is not '\r', which is the indicator that we need to test this at the beginning of the next block.
			if (position + runLength == count - 1)
			{
				if (buffer[offset + count - 1] == CR)
				{
					// Whether this CR starts a Crlf is only known from the first byte of the next
					// block.
					_LastBlockEndedWithPossibleCrlf = true;
				}
				else
				{
					// The last byte is not a CR, so the pending Crlfs can be written out here.
					UnfoldPendingCrlfs();
					_InnerStream.Write(buffer, offset + position + runLength, 1);
				}
			}
		}

		/// <summary>
		/// Writes every held Crlf and resets the count to zero.
		/// </summary>
		private void UnfoldPendingCrlfs()
		{
			for (int i = 0; i < _ConsecutiveCrlfs; i++)
			{
				_InnerStream.Write(_Crlf, 0, _Crlf.Length);
			}

			_ConsecutiveCrlfs = 0;
		}

		/// <summary>
		/// Reads position + 1, so callers must keep position below the last index of the block.
		/// </summary>
		private static bool Crlf(byte[] buffer, int position)
		{
			return buffer[position] == CR && buffer[position + 1] == LF;
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		public override long Length => throw new System.NotImplementedException();

		public override long Position
		{
			get => throw new System.NotImplementedException();
			set => throw new System.NotImplementedException();
		}
	}
}
