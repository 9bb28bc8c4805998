/*
 * Encodes text as quoted-printable into a stream line by line, and provides static helpers that
 * produce "Q" encoded-words for header values. EncodeLineAsync turns each code point into bytes of
 * the configured encoding and writes each byte either literally or as =XX. It inserts an "=" soft
 * line break whenever the next token would pass the maximum line length. With increaseEntropy,
 * some bytes that could be written literally are encoded at random. The header helpers track the
 * current line length of a caller's StringBuilder and fold at 76 characters by closing the
 * encoded-word and opening a new UTF-8 one on a continuation line. Close must be called to flush
 * the buffered writer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	[Localizable(false)]
	internal class QuotedPrintableEncoder : TextEncoder
	{
		private readonly System.Text.Encoding _Encoding;
		private readonly bool _IncreaseEntropy;
		private readonly int _MaxLineLength;
		private readonly System.IO.TextWriter _Writer;
		/// <summary>
		/// Line separators are written before each line rather than after it, so no separator
		/// follows the last line. Lines "a", "", "b" produce "a", CRLF, CRLF, "b".
		/// </summary>
		private bool _FirstLineWritten;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "TextWriter ist die Basisklasse, die wir hier genutzt wird. Die korrekte Klasse wird natürlich dispost.")]
		public QuotedPrintableEncoder(System.IO.Stream stream, LineEndingType lineEndingType, int maxLineLength, System.Text.Encoding encoding, bool increaseEntropy)
			: base(stream, lineEndingType)
		{
			_MaxLineLength = maxLineLength;
			_Encoding = encoding ?? throw new System.ArgumentNullException(nameof(encoding));
			_IncreaseEntropy = increaseEntropy;
			// Every character handed to this writer is ASCII, either a literal byte below 0x7F or
			// "=XX", so the single-byte code page only ever sees ASCII.
			_Writer = new System.IO.StreamWriter(stream, StreamWriterEncoding) { NewLine = lineEndingType.GetLineEnding() };
		}

		public override async Task EncodeLineAsync(string text)
		{
			if (_FirstLineWritten || text.IsNullOrEmpty())
			{
				await _Writer.WriteLineAsync();
			}

			_FirstLineWritten = true;

			if (text.IsNullOrEmpty())
			{
				return;
			}

			LineLengthConformity lineStatus = new LineLengthConformity();

			foreach (int codePoint in GetCodePoints(text))
			{
				byte[] encodedBytes = _Encoding.GetBytes(char.ConvertFromUtf32(codePoint));

				foreach (byte currentByte in encodedBytes)
				{
					// A space is always written literally. Any other byte is literal only if it
					// needs no encoding and entropy is off, or the random draw from 0 to 99 is at
					// most 66. That means 67 of 100 draws keep the byte literal and the rest
					// encode it as, for example, "=41" for 'A'.
					if (currentByte == 0x20 || !MustBeEncoded(currentByte) && (!_IncreaseEntropy || Random.Next(0, 100) <= 66))
					{
						// Room is reserved before writing, one character for a literal byte and
						// three for "=XX", so an escape is never split by a soft break.
						await EnsureLineLengthConformityAsync(1, lineStatus);
						await _Writer.WriteAsync((char)currentByte);
					}
					else
					{
						await EnsureLineLengthConformityAsync(3, lineStatus);
						await _Writer.WriteAsync("=" + currentByte.ToString("X2"));
					}
				}
			}
		}

		private static readonly global::SecurityDriven.Inferno.CryptoRandom Random = new global::SecurityDriven.Inferno.CryptoRandom();

		/// <summary>
		/// Bytes below 0x21 (controls and space), '=', '?', '_' and anything above 0x7E require
		/// escaping.
		/// </summary>
		private static bool MustBeEncoded(int codePoint)
		{
			return codePoint < 0x21    // space or crap
			       || codePoint == 0x3D
			       || codePoint == 0x3F
			       || codePoint == 0x5F
			       || codePoint > 0x7E;
		}

		/// <summary>
		/// Yields whole code points, so "a" followed by an emoji gives 0x61 and then 0x1F600. The
		/// low surrogate is skipped after a high one. A lone surrogate makes ConvertToUtf32 throw
		/// ArgumentException.
		/// </summary>
		internal static IEnumerable<int> GetCodePoints(string input)
		{
			for (int i = 0; i < input.Length; i++)
			{
				yield return char.ConvertToUtf32(input, i);
				if (char.IsHighSurrogate(input[i]))
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Produces Q-style text without wrapper or folding. Space becomes '_', '=' becomes "=3D",
		/// and printable ASCII other than '?' and '_' stays literal. Every other char is written as
		/// lowercase =xx bytes in the given encoding. Null or empty input throws.
		/// </summary>
		public static void Encode(string input, System.Text.Encoding encoding, System.Text.StringBuilder output)
		{
			if (string.IsNullOrEmpty(input))
			{
				throw new System.ArgumentNullException(nameof(input));
			}

			foreach (char singleChar in input)
			{
				switch (singleChar)
				{
					case ' ':
						output.Append('_');
						break;
					case '=':
						output.Append("=3D");
						break;
					default:
						if (singleChar >= ' ' && singleChar < 127 && singleChar != '?' && singleChar != '_')
						{
							output.Append(singleChar);
						}
						else
						{
							foreach (byte currentByte in encoding.GetBytes(new[] { singleChar }))
							{
								output.AppendFormat("={0:x2}", currentByte);
							}
						}

						break;
				}
			}
		}

		/// <summary>
		/// Writes one complete "=?utf-8?Q?...?=" encoded-word, folding as needed, and returns the
		/// resulting line length. Commas are escaped as well. The two characters of the closing
		/// "?=" are added to the returned length but are not checked against the limit.
		/// </summary>
		public static int EncodeHeaderValue(string value, System.Text.StringBuilder output, int currentLineLength)
		{
			bool hasLineWrapBeenInserted;
			currentLineLength = AppendEncodingStart(output, currentLineLength, out hasLineWrapBeenInserted);
			char pendingHighSurrogate = '\0';

			foreach (char singleChar in value)
			{
				switch (singleChar)
				{
					// A space is always written as '_', also right after a fold, because the
					// whitespace of the fold itself is ignored when decoding.
					case ' ':
						currentLineLength = EnsureLineLengthConformity(output, 1, currentLineLength, out hasLineWrapBeenInserted);
						output.Append('_');
						break;
					case '=':
						currentLineLength = EnsureLineLengthConformity(output, 3, currentLineLength, out hasLineWrapBeenInserted);
						output.Append("=3D");
						break;
					case ',':
						currentLineLength = EnsureLineLengthConformity(output, 3, currentLineLength, out hasLineWrapBeenInserted);
						output.Append("=2C");
						break;
					default:
						if (singleChar > ' ' && singleChar < 127 && singleChar != '?' && singleChar != '_')
						{
							currentLineLength = EnsureLineLengthConformity(output, 1, currentLineLength, out hasLineWrapBeenInserted);
							output.Append(singleChar);
						}
						else
						{
							if (char.IsHighSurrogate(singleChar))
							{
								// A high surrogate is held back so that it and the following low
								// surrogate are encoded together as one UTF-8 sequence.
								pendingHighSurrogate = singleChar;
								break;
							}

							char[] sequence = pendingHighSurrogate != '\0' && char.IsLowSurrogate(singleChar) ? new[] { pendingHighSurrogate, singleChar } : new[] { singleChar };
							pendingHighSurrogate = '\0';
							byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(sequence);
							// All bytes of one character are reserved together, for example 12
							// characters for a 4-byte emoji, so its escapes never straddle a fold.
							currentLineLength = EnsureLineLengthConformity(output, encodedBytes.Length * 3, currentLineLength, out hasLineWrapBeenInserted);
							foreach (byte currentByte in encodedBytes)
							{
								output.AppendFormat("={0:x2}", currentByte);
							}
						}

						break;
				}
			}

			output.Append("?=");

			return currentLineLength + 2;
		}

		internal static bool IsEncodingRequired([JetBrains.Annotations.NotNull] string input)
		{
			if (input == null)
			{
				throw new System.ArgumentNullException(nameof(input));
			}

			return input.Any(c => c != '\r' && c != '\n' && (c < ' ' || c > 127));
		}

		/// <summary>
		/// Checks whether the next token fits on the current line, raising the limit by one when
		/// the line state flags a transparency character. If the token does not fit, it writes a
		/// soft break and starts the new line's count with the token's own length. For example,
		/// with a limit of 76, length 74 and a 3-character escape, 77 exceeds 76, so "=" and a
		/// newline are written and the length becomes 3.
		/// </summary>
		private async Task EnsureLineLengthConformityAsync(int requiredCharCount, LineLengthConformity lineStatus)
		{
			int maximumMaxLineLength = _MaxLineLength;

			if (lineStatus.HasTransparencyCharInLine)
			{
				maximumMaxLineLength++;
			}

			if (lineStatus.CurrentLength + requiredCharCount > maximumMaxLineLength)
			{
				await _Writer.WriteLineAsync("=");
				lineStatus.CurrentLength = requiredCharCount;
				lineStatus.HasTransparencyCharInLine = false;
			}
			else
			{
				lineStatus.CurrentLength += requiredCharCount;
			}
		}

		private static int EnsureLineLengthConformity(System.Text.StringBuilder sb, int requiredCharCount, int currentLineLength, out bool hasLineWrapBeenInserted)
		{
			// Folding closes the current word with "?=", ends the line, and opens " =?utf-8?Q?" on
			// the next one. The new length, 6 plus the charset name length, is 11 for "utf-8" and
			// counts the leading space.
			if (currentLineLength + requiredCharCount > 76)
			{
				sb.AppendLine("?=");
				sb.AppendFormat(" =?{0}?Q?", System.Text.Encoding.UTF8.BodyName);
				currentLineLength = 6 + System.Text.Encoding.UTF8.BodyName.Length;
				hasLineWrapBeenInserted = true;
			}
			else
			{
				currentLineLength += requiredCharCount;
				hasLineWrapBeenInserted = false;
			}

			return currentLineLength;
		}

		private static int AppendEncodingStart(System.Text.StringBuilder sb, int currentLineLength, out bool hasLineWrapBeenInserted)
		{
			// "=?" plus the charset name plus "?Q?" comes to 5 plus the name length, which is 10
			// for "utf-8". Starting at 68 gives 78, which exceeds 76, so the word starts on a new
			// continuation line at length 11.
			int nextLength = currentLineLength + 5 + System.Text.Encoding.UTF8.BodyName.Length;

			// If the next characters are over the line length limit, insert a linebreak before
			if (nextLength > 76)
			{
				sb.AppendLine();
				sb.AppendFormat(" =?{0}?Q?", System.Text.Encoding.UTF8.BodyName);
				hasLineWrapBeenInserted = true;
				return 5 + System.Text.Encoding.UTF8.BodyName.Length + 1;
			}

			sb.AppendFormat("=?{0}?Q?", System.Text.Encoding.UTF8.BodyName);
			hasLineWrapBeenInserted = false;
			return nextLength;
		}

		public override void Close()
		{
			// Only flushes; the writer is not disposed here.
			_Writer.Flush();
		}
		private static readonly System.Text.Encoding StreamWriterEncoding = System.Text.Encoding.GetEncoding(437);

		/// <summary>
		/// Per-line state is created fresh in each EncodeLineAsync call, so every input line starts
		/// counting from 0.
		/// </summary>
		private class LineLengthConformity
		{
			public int CurrentLength { get; set; }

			public bool HasTransparencyCharInLine { get; set; }
		}
	}
}
