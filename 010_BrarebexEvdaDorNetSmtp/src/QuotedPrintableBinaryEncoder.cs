using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Quoted-printable encodes binary content. Line breaks (CRLF or a lone LF) in the content stay
	/// line breaks; long lines get soft line breaks so no line exceeds 76 characters.
	/// </summary>
	internal sealed class QuotedPrintableBinaryEncoder : BinaryEncoder
	{
		private readonly StringBuilder _Line = new StringBuilder();
		private bool _FirstLineWritten;

		public QuotedPrintableBinaryEncoder(Stream outputStream)
			: base(outputStream)
		{
		}

		public override async Task EncodeAsync(Stream input)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			var lineBytes = new MemoryStream();
			var buffer = new byte[8192];
			bool pendingCarriageReturn = false;
			bool anyLine = false;
			int read;

			while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
			{
				for (int i = 0; i < read; i++)
				{
					byte b = buffer[i];
					if (pendingCarriageReturn)
					{
						pendingCarriageReturn = false;
						if (b == 10)
						{
							WriteEncodedLine(lineBytes);
							anyLine = true;
							continue;
						}

						lineBytes.WriteByte(13);
					}

					if (b == 13)
					{
						pendingCarriageReturn = true;
					}
					else if (b == 10)
					{
						WriteEncodedLine(lineBytes);
						anyLine = true;
					}
					else
					{
						lineBytes.WriteByte(b);
					}
				}
			}

			if (pendingCarriageReturn)
			{
				lineBytes.WriteByte(13);
			}

			if (lineBytes.Length > 0 || !anyLine)
			{
				WriteEncodedLine(lineBytes);
			}
		}

		/// <summary>
		/// Encodes one line of content. The line break of the previous line is written first, so the
		/// output does not end with one.
		/// </summary>
		private void WriteEncodedLine(MemoryStream lineBytes)
		{
			byte[] bytes = lineBytes.ToArray();
			lineBytes.SetLength(0);

			if (_FirstLineWritten)
			{
				OutputStream.Write(Translator.WindowsNewLineBuffer, 0, Translator.WindowsNewLineBuffer.Length);
			}

			_FirstLineWritten = true;
			_Line.Clear();
			int column = 0;

			for (int i = 0; i < bytes.Length; i++)
			{
				byte b = bytes[i];
				bool isLast = i == bytes.Length - 1;
				// Whitespace at the end of a line would be removed in transport, so it is encoded there.
				bool literal = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !isLast);
				string token = literal ? ((char)b).ToString() : "=" + b.ToString("X2");

				// The soft line break "=" needs one column, so a line holds at most 75 characters of text.
				if (column + token.Length > Encoder.MaxLineLength - 1)
				{
					_Line.Append("=\r\n");
					column = 0;
				}

				_Line.Append(token);
				column += token.Length;
			}

			byte[] encoded = Encoding.ASCII.GetBytes(_Line.ToString());
			OutputStream.Write(encoded, 0, encoded.Length);
		}
	}
}
