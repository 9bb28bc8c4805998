/*
 * Base for line decoders that write text back out as bytes in a fixed encoding. Decode holds each
 * line back until the next one arrives, so FlushLine learns that a line is the last only at Close.
 * Close flushes the held line with isLastLine true before closing the base.
 */
using System;
using System.IO;
using System.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	internal abstract class TextDecoder : Decoder
	{
		private readonly Encoding _Encoding;
		private readonly byte[] _NewLineBuffer;

		private string _LastLine;

		protected TextDecoder(Stream stream, Predicate<string> lineFilter, Encoding encoding)
			: base(stream, lineFilter)
		{
			_Encoding = encoding;
			_NewLineBuffer = _Encoding.GetBytes("\r\n");
		}

		protected void FlushString(string input, bool emitNewLine)
		{
			// Lines the filter rejects write neither text nor a line break.
			if(!LineFilter(input))
				return;

			var buffer = _Encoding.GetBytes(input);

			OutputStream.Write(buffer, 0,buffer.Length);

			if(emitNewLine)
				EmitNewLine();
		}

		public override void Decode(string input)
		{
			if(input == null)
				return;

			if (_LastLine == null)
			{
				_LastLine = input;
				return;
			}

			FlushLine(_LastLine, false);
			_LastLine = input;
		}

		public override void Close()
		{
			if (_LastLine != null)
			{
				FlushLine(_LastLine, true);
				_LastLine = null;
			}

			base.Close();
		}

		protected abstract void FlushLine(string input, bool isLastLine);

		private void EmitNewLine()
		{
			OutputStream.Write(_NewLineBuffer,0, _NewLineBuffer.Length);
		}
	}
}
