/*
 * Decodes quoted-printable text one line per call into the output stream, writing a CRLF before
 * each line unless the previous non-empty line ended in '=', so those lines are joined.
 */
using System;
using JetBrains.Annotations;
using System.IO;
using System.Security.Cryptography;
using Brarebex.EvdaDor.Compatibility;

namespace Brarebex.EvdaDor.Net.Smtp
{
	internal sealed class BinaryQuotedPrintableDecoder : Decoder
	{
		public BinaryQuotedPrintableDecoder(Stream outputStream, Predicate<string> lineFilter, HashAlgorithm hashAlgorithm) : base(outputStream, lineFilter, hashAlgorithm)
		{

		}

		private bool _IsNewLineRequired;

		public override void Decode([NotNull] string input)
		{
			if (input == null)
			{
				throw new System.ArgumentNullException(nameof(input));
			}

			// The CRLF is written before the next line, not after the current one, so the final
			// line gets none.
			if (_IsNewLineRequired)
			{
				OutputStream.Write(Translator.WindowsNewLineBuffer, 0, Translator.WindowsNewLineBuffer.Length);
			}

			// Empty input leaves the flag as it was.
			if (input.IsNotNullOrEmpty())
			{
				_IsNewLineRequired = input[input.Length - 1] != '=';
			}

			TransferEncodingTool.DecodeQuotedPrintable(input, false, OutputStream);
		}
	}
}
