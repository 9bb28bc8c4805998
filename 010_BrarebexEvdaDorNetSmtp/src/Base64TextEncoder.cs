using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Base64 encodes text that is given line by line: the lines are written in their charset with a
	/// line break between them, and the resulting bytes are encoded.
	/// </summary>
	internal sealed class Base64TextEncoder : TextEncoder
	{
		private readonly Encoding _Encoding;
		private readonly Base64Encoder _Base64Encoder;
		private bool _FirstLineWritten;

		public Base64TextEncoder(Stream outputStream, LineEndingType lineEndingType, Encoding encoding)
			: base(outputStream, lineEndingType)
		{
			_Encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
			_Base64Encoder = new Base64Encoder(outputStream);
		}

		public override Task EncodeLineAsync(string text)
		{
			if (_FirstLineWritten)
			{
				_Base64Encoder.Write(NewLine, 0, NewLine.Length);
			}

			_FirstLineWritten = true;

			if (!string.IsNullOrEmpty(text))
			{
				byte[] buffer = _Encoding.GetBytes(text);
				_Base64Encoder.Write(buffer, 0, buffer.Length);
			}

			return Task.CompletedTask;
		}

		public override void Close()
		{
			_Base64Encoder.Close();
		}
	}
}
