using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Writes text that needs no transfer encoding in its charset, with a line break between the lines.
	/// </summary>
	internal sealed class PlainTextEncoder : TextEncoder
	{
		private readonly Encoding _Encoding;
		private bool _FirstLineWritten;

		public PlainTextEncoder(Stream outputStream, LineEndingType lineEndingType, Encoding encoding)
			: base(outputStream, lineEndingType)
		{
			_Encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
		}

		public override async Task EncodeLineAsync(string text)
		{
			if (_FirstLineWritten)
			{
				await OutputStream.WriteAsync(NewLine, 0, NewLine.Length);
			}

			_FirstLineWritten = true;

			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			byte[] buffer = _Encoding.GetBytes(text);
			await OutputStream.WriteAsync(buffer, 0, buffer.Length);
		}
	}
}
