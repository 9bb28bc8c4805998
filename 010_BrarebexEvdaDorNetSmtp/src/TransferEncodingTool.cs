using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using JetBrains.Annotations;

using InfiniTec.IO;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Decodes the content of mime parts, quoted-printable text, RFC 2047 encoded words and charset names.
	/// </summary>
	internal static class TransferEncodingTool
	{
		/// <summary>
		/// Reads the body of a mime part: base64 and quoted-printable content is decoded, other content
		/// is taken byte for byte from the stream (so it does not depend on the encoding the reader
		/// uses for lines), without the line break that ends the body when <paramref name="withoutLastLineBreak"/> is set.
		/// </summary>
		public static ClonableStream ReadContent([NotNull] ILineReader reader, [NotNull] SmtpHeaderCollection headers, bool withoutLastLineBreak,
			out bool isBodyPresent, out byte[] sha256Hash, out Encoding detectedSourceEncoding)
		{
			isBodyPresent = false;
			detectedSourceEncoding = null;
			var content = MailStorage.Current.GetStorageStream();
			try
			{
				TransferEncoding transferEncoding = headers.TransferEncoding;
				if (transferEncoding == TransferEncoding.Base64 || transferEncoding == TransferEncoding.QuotedPrintable)
				{
					using (var decoder = Decoder.GetDecoder(transferEncoding, headers.ContentType, content, MimePart.FallbackSourceEncoding))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							isBodyPresent = true;
							decoder.Decode(line);
						}

						decoder.Close();
						sha256Hash = decoder.Sha256Hash;
						detectedSourceEncoding = decoder.DetectedSourceEncoding;
					}
				}
				else
				{
					long start = reader.StreamPosition;
					while (reader.ReadLine() != null)
					{
						isBodyPresent = true;
					}

					// The quoted-printable decoder drops the line break that ends the body as well, so
					// text stays the same when the part is re-encoded (e.g. by DowngradeTo7Bit).
					long end = reader.StreamPosition - (withoutLastLineBreak && isBodyPresent ? BoundLineReader.GetLastLineBreakLength(reader) : 0);
					if (end > start)
					{
						new BoundStream(reader.Stream, start, end - start).CopyTo(content);
					}

					sha256Hash = ComputeSha256Hash(content);
				}
			}
			catch (FormatException ex)
			{
				content.Dispose();
				throw new DecodingException($"The content of the mime part could not be decoded. Error: {ex.Message}", ex);
			}
			catch
			{
				content.Dispose();
				throw;
			}

			content.Seek(0, SeekOrigin.Begin);
			return content;
		}

		/// <summary>
		/// The SHA-256 hash of the whole stream; its position is kept.
		/// </summary>
		public static byte[] ComputeSha256Hash([NotNull] Stream content)
		{
			long position = content.Position;
			content.Seek(0, SeekOrigin.Begin);
			using (var sha256 = SHA256.Create())
			{
				byte[] hash = sha256.ComputeHash(content);
				content.Seek(position, SeekOrigin.Begin);
				return hash;
			}
		}

		/// <summary>
		/// An RFC 2047 encoded word: =?charset[*language]?B|Q?text?=
		/// </summary>
		private static readonly Regex EncodedWordRegex = new Regex(
			@"=\?(?<charset>[^?*\s]+)(?:\*[^?\s]*)?\?(?<encoding>[bBqQ])\?(?<text>[^?\s]*)\?=",
			RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture);

		/// <summary>
		/// Whitespace between two encoded words is not part of the text (RFC 2047, section 6.2).
		/// </summary>
		private static readonly Regex WhitespaceBetweenEncodedWordsRegex = new Regex(
			@"(?<=\?=)\s+(?==\?[^?*\s]+(?:\*[^?\s]*)?\?[bBqQ]\?[^?\s]*\?=)",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Gets the encoding for a charset name. Quotes around the name are ignored, and an unknown
		/// charset gives <see cref="MimePart.FallbackSourceEncoding"/>.
		/// </summary>
		public static Encoding GetEncoding([NotNull] string charset)
		{
			if (charset == null)
			{
				throw new ArgumentNullException(nameof(charset));
			}

			string name = charset.Trim().Trim('"', '\'').Trim();

			if (TryGetEncoding(name, out var encoding))
			{
				return encoding;
			}

			// Non-standard names like "x-windows-1252" or "utf8" are tried without their decoration.
			if (name.StartsWith("x-", StringComparison.OrdinalIgnoreCase) && TryGetEncoding(name.Substring(2), out encoding))
			{
				return encoding;
			}

			if (name.Equals("utf8", StringComparison.OrdinalIgnoreCase))
			{
				return Encoding.UTF8;
			}

			return MimePart.FallbackSourceEncoding;
		}

		private static bool TryGetEncoding(string name, out Encoding encoding)
		{
			encoding = null;
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			try
			{
				encoding = Encoding.GetEncoding(name);
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Decodes the RFC 2047 encoded words of a header value. A value without encoded words is
		/// returned as it is. Returns false when an encoded word cannot be decoded.
		/// </summary>
		public static bool TryDecodeHeaderEntry([CanBeNull] string value, [NotNull] Encoding fallbackSourceEncoding, out string decodedValue)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOf("=?", StringComparison.Ordinal) < 0)
			{
				decodedValue = value;
				return true;
			}

			bool failed = false;
			string joined = WhitespaceBetweenEncodedWordsRegex.Replace(value, string.Empty);
			string result = EncodedWordRegex.Replace(joined, match =>
			{
				if (TryDecodeEncodedWord(match, fallbackSourceEncoding, out string decodedWord))
				{
					return decodedWord;
				}

				failed = true;
				return match.Value;
			});

			decodedValue = failed ? null : result;
			return !failed;
		}

		private static bool TryDecodeEncodedWord(Match match, Encoding fallbackSourceEncoding, out string decodedWord)
		{
			decodedWord = null;
			Encoding encoding = GetEncoding(match.Groups["charset"].Value);
			string text = match.Groups["text"].Value;

			byte[] bytes;
			if (match.Groups["encoding"].Value.Equals("B", StringComparison.OrdinalIgnoreCase))
			{
				// Missing padding is common in the wild and is added before decoding.
				int remainder = text.Length % 4;
				if (remainder == 1)
				{
					return false;
				}

				if (remainder > 1)
				{
					text += new string('=', 4 - remainder);
				}

				try
				{
					bytes = Convert.FromBase64String(text);
				}
				catch (FormatException)
				{
					return false;
				}
			}
			else
			{
				bytes = DecodeQuotedPrintableToBytes(text, true, false);
			}

			// Text declared as ASCII that carries 8 bit bytes is read with the fallback encoding.
			if (Encoding.ASCII.Equals(encoding) && Array.Exists(bytes, b => b > 127))
			{
				encoding = fallbackSourceEncoding;
			}

			decodedWord = encoding.GetString(bytes);
			return true;
		}

		/// <summary>
		/// Decodes a quoted-printable line to text. The bytes are read with <paramref name="detectedSourceEncoding"/>;
		/// when that is ASCII and the line holds 8 bit bytes, it is switched to <paramref name="fallbackSourceEncoding"/>
		/// for this and the following lines. An '=' that does not start an escape is kept, a trailing one as well.
		/// </summary>
		/// <param name="input">The encoded line.</param>
		/// <param name="decodeUnderscoreAsSpace">True for the Q encoding of header words, where '_' stands for a space.</param>
		/// <param name="fallbackSourceEncoding">The encoding for 8 bit content declared as ASCII.</param>
		/// <param name="detectedSourceEncoding">The encoding of the decoded bytes; null means ASCII.</param>
		public static string DecodeQuotedPrintable([NotNull] string input, bool decodeUnderscoreAsSpace, [NotNull] Encoding fallbackSourceEncoding, ref Encoding detectedSourceEncoding)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			byte[] bytes = DecodeQuotedPrintableToBytes(input, decodeUnderscoreAsSpace, false);

			if (detectedSourceEncoding == null || Encoding.ASCII.Equals(detectedSourceEncoding))
			{
				detectedSourceEncoding = Array.Exists(bytes, b => b > 127) ? fallbackSourceEncoding : Encoding.ASCII;
			}

			return detectedSourceEncoding.GetString(bytes);
		}

		/// <summary>
		/// Decodes a quoted-printable line and writes the bytes to <paramref name="output"/>. A trailing
		/// '=' is a soft line break and is not written.
		/// </summary>
		public static void DecodeQuotedPrintable([NotNull] string input, bool decodeUnderscoreAsSpace, [NotNull] Stream output)
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}

			if (output == null)
			{
				throw new ArgumentNullException(nameof(output));
			}

			byte[] bytes = DecodeQuotedPrintableToBytes(input, decodeUnderscoreAsSpace, true);
			output.Write(bytes, 0, bytes.Length);
		}

		private static byte[] DecodeQuotedPrintableToBytes(string input, bool decodeUnderscoreAsSpace, bool dropSoftLineBreak)
		{
			var result = new MemoryStream(input.Length);
			int length = input.Length;

			if (dropSoftLineBreak && length > 0 && input[length - 1] == '=')
			{
				length--;
			}

			for (int i = 0; i < length; i++)
			{
				char c = input[i];
				if (c == '=' && i + 2 < length && input[i + 1].IsHexDigit() && input[i + 2].IsHexDigit())
				{
					result.WriteByte((byte)(Uri.FromHex(input[i + 1]) * 16 + Uri.FromHex(input[i + 2])));
					i += 2;
				}
				else if (c == '_' && decodeUnderscoreAsSpace)
				{
					result.WriteByte(0x20);
				}
				else if (c > 0xFF)
				{
					// Characters outside the byte range cannot come from a quoted-printable line; they
					// are kept as UTF-8.
					byte[] utf8 = Encoding.UTF8.GetBytes(c.ToString());
					result.Write(utf8, 0, utf8.Length);
				}
				else
				{
					result.WriteByte((byte)c);
				}
			}

			return result.ToArray();
		}
	}
}
