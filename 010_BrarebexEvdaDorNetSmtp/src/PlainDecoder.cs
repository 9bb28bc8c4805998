using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Writes the lines of content that is not transfer encoded (7bit, 8bit, binary) back as bytes
	/// in their charset, with CRLF between the lines and none after the last one.
	/// </summary>
	internal sealed class PlainDecoder : Decoder
	{
		private readonly Encoding _Encoding;
		private bool _IsNewLineRequired;

		public PlainDecoder(Stream outputStream, Predicate<string> lineFilter, Encoding encoding, HashAlgorithm hashAlgorithm)
			: base(outputStream, lineFilter, hashAlgorithm)
		{
			_Encoding = encoding ?? Encoding.ASCII;
			DetectedSourceEncoding = _Encoding;
		}

		public override void Decode(string input)
		{
			if (input == null || !LineFilter(input))
			{
				return;
			}

			if (_IsNewLineRequired)
			{
				OutputStream.Write(Translator.WindowsNewLineBuffer, 0, Translator.WindowsNewLineBuffer.Length);
			}

			_IsNewLineRequired = true;
			byte[] buffer = _Encoding.GetBytes(input);
			OutputStream.Write(buffer, 0, buffer.Length);
		}
	}
}
