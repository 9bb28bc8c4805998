using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Provides methods and properties to work with an SMTP header.
	/// </summary>
	public abstract class SmtpHeader
	{
		/// <summary>
		/// Gets or sets the lines from the original header that are used to receive this information.
		/// </summary>
		public IReadOnlyCollection<string> OriginalHeaderLines { get; private set; }
		/// <summary>
		/// Gets or sets the name of this header.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Gets the original raw value of the header.
		/// </summary>
		public abstract string RawValue { get; }

		/// <summary>
		/// Tries to register a <see cref="SmtpHeader"/>.
		/// </summary>
		/// <param name="headerDefinition">The custom <see cref="SmtpHeader"/>.</param>
		/// <typeparam name="T">A type deriving from <see cref="SmtpHeader"/>.</typeparam>
		/// <returns></returns>
		public static bool TryRegisterHeader<T>([NotNull] SmtpHeaderDefinition<T> headerDefinition)
			where T : SmtpHeader
		{
			if (headerDefinition == null)
			{
				throw new ArgumentNullException(nameof(headerDefinition));
			}
			// The first registration for a name wins. Because names are compared without regard to
			// case, "X-A" and "x-a" collide.
			if (!_HeaderFactory.TryAdd(headerDefinition.Name, headerDefinition))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Decodes the returns the header value.
		/// </summary>
		/// <returns>the header value.</returns>
		protected static string DecodeValue(string value)
		{
			string unfoldedValue = Unfold(value);

			// If decoding fails, the value is returned unfolded but not decoded.
			if (!TransferEncodingTool.TryDecodeHeaderEntry(unfoldedValue, MimePart.FallbackSourceEncoding, out string decodedValue))
			{
				return unfoldedValue;
			}

			return decodedValue;
		}

		private static string Unfold(string input)
		{
			// Removes a CRLF only when whitespace follows it, or when a leading CRLF is followed
			// by whitespace. The whitespace itself stays.
			return System.Text.RegularExpressions.Regex.Replace(input, "^\\r\\n\\s|\\r\\n(?=\\s)", string.Empty);
		}

		/// <inheritdoc />
		public abstract SmtpHeader Merge(SmtpHeader existingHeader);

		internal const int MaxLineLength = 78;

		#region serialization
		internal abstract IEnumerable<string> Serialize();

		/// <summary>
		/// Serializes this instance.
		/// </summary>
		/// <returns></returns>
		protected IEnumerable<string> Serialize(string value, Func<string, IEnumerable<string>> tokenizer = null)
		{
			var sb = new StringBuilder();

			sb.Append(Name);
			sb.Append(": ");

			// With an empty value, only "Name: " is returned, as a single line.
			if (value.IsNullOrEmpty())
			{
				//We special case blank values because we do not want to encode them.
				yield return sb.ToString();
				yield break;
			}

			// The default tokenizer yields one token per character, so each character is checked
			// for encoding on its own.
			tokenizer = tokenizer ?? (s => s.AsEnumerable());

			int currentLineLength = sb.Length;

			if (QuotedPrintableEncoder.IsEncodingRequired(value))
			{
				EncodeQuotedPrintable(value, tokenizer, sb, currentLineLength);

				int readOffset = 0;
				// The QP output holds CRLF line breaks. This loop splits it at each CRLF and drops
				// the pair. Example: "A\r\n B" yields "A" and " B".
				int currentChunkLength = 1;

				while (readOffset + currentChunkLength < sb.Length)
				{
					if (sb[readOffset + currentChunkLength - 1] == '\r' && sb[readOffset + currentChunkLength] == '\n')
					{
						yield return sb.ToString(readOffset, currentChunkLength - 1);
						readOffset += currentChunkLength + 1;
						currentChunkLength = 0;
						continue;
					}

					currentChunkLength++;
				}

				// This emits the text after the last CRLF. Because the scan stops one character
				// early, this also covers the final character.
				if (currentChunkLength > 0)
				{
					yield return sb.ToString(readOffset, currentChunkLength);
				}
			}
			else
			{
				foreach (string chunk in SerializeAsciiHeaderValue(value, currentLineLength, sb, false))
				{
					yield return chunk;
				}
			}
		}

		private static void EncodeQuotedPrintable([NotNull] string value, [NotNull] Func<string, IEnumerable<string>> tokenizer, [NotNull] StringBuilder sb, int currentLineLength)
		{
			foreach (string item in tokenizer(value))
			{
				// ReSharper disable once AssignNullToNotNullAttribute
				if (QuotedPrintableEncoder.IsEncodingRequired(item))
				{
					// Surrounding double quotes are removed before encoding. The returned length
					// continues the line count for the next token.
					currentLineLength = QuotedPrintableEncoder.EncodeHeaderValue(item.Trim('\"'), sb, currentLineLength);
				}
				else
				{
					var tempSb = new StringBuilder();
					IEnumerable<string> lines = SerializeAsciiHeaderValue(item, currentLineLength, tempSb, true);
					bool first = true;

					foreach (string line in lines)
					{
						if (!first)
						{
							// Lines after the first start a new physical line, so the column count
							// starts again from the line's own length.
							sb.AppendLine();
							currentLineLength = 0;
						}
						first = false;
						sb.Append(line);
						currentLineLength += line.Length;
					}
				}
			}
		}

		private static IEnumerable<string> SerializeAsciiHeaderValue(string value, int currentLineLength, StringBuilder sb, bool allowWrapLines)
		{
			value = value.Replace("\r\n", "\r\n ");
			// CRLF sequences inside the value are kept, each with a space put after it, so a
			// break there becomes a fold point and the following line starts with whitespace.
			string remaining = value;
			// When the name prefix already fills the line, the first chunk gets zero width. The
			// inner search then walks right to the next blank.
			int availableLineLength = Math.Max(0, MaxLineLength - currentLineLength);

			bool first = true;
			string lastRemaining = null;
			int equalRemainingCount = 0;
			while (!remaining.IsNullOrEmpty())
			{
				// This guard stops the loop if the remaining text is unchanged for more than 20
				// iterations in a row. It throws instead of looping forever.
				if (lastRemaining == remaining)
				{
					if (++equalRemainingCount > 20)
					{
						throw new InvalidMessageHeaderException("A message header value cannot be encoded. Value:\n" + value);
					}
				}
				else
				{
					equalRemainingCount = 0;
				}

				lastRemaining = remaining;
				if (remaining.Length <= availableLineLength)
				{
					if (!first && !IsSpaceOrTab(remaining[0]))
					{
						sb.Append(" ");
					}

					sb.Append(remaining);
					string line = sb.ToString();
					if (allowWrapLines)
					{
						yield return line;
					}
					else
					{
						if (line.IsNotNullOrWhiteSpace())
						{
							yield return line;
						}
					}

					yield break;
				}

				// Searches back from the line width for a blank to break at. The break keeps the
				// blank at the start of the next chunk, which makes it a fold.
				int chunkEnd = availableLineLength;
				while (chunkEnd > -1 && !IsSpaceOrTab(remaining[chunkEnd]))
				{
					chunkEnd--;
				}

				if (chunkEnd < 1)
				{
					// The text starts with a blank, and the line is already partly used by earlier
					// text. An empty chunk ends that line, and the text is retried on a fresh line
					// of 77 characters.
					if (chunkEnd == 0 && allowWrapLines && availableLineLength < MaxLineLength - 1)
					{
						yield return string.Empty;
						availableLineLength = MaxLineLength - 1;
						first = false;
						continue;
					}

					// No blank is found within the width. The line overflows up to the next blank
					// or the end of the text, because a word is never split.
					chunkEnd = availableLineLength;
					while (chunkEnd < remaining.Length && !IsSpaceOrTab(remaining[chunkEnd]))
					{
						chunkEnd++;
					}
				}

				if (!first && !IsSpaceOrTab(remaining[0]))
				{
					sb.Append(" ");
				}

				sb.Append(remaining, 0, chunkEnd);
				yield return sb.ToString();
				// The builder may hold the "Name: " prefix. It is cleared once, after the first
				// emitted line, so later lines carry only value text.
				sb.Length = 0;
				remaining = remaining.Substring(chunkEnd);
				// Continuation lines get 77 characters rather than 78, which leaves room for the
				// single space that may be added in front.
				availableLineLength = MaxLineLength - 1;
				first = false;
			}
		}

		private static bool IsSpaceOrTab(char c)
		{
			return c == ' ' || c == '\t';
		}

		#endregion serialization

		#region parsing
		private static readonly ConcurrentDictionary<string, SmtpHeaderDefinition> _HeaderFactory = new ConcurrentDictionary<string, SmtpHeaderDefinition>(StringComparer.OrdinalIgnoreCase);

		internal static SmtpHeader ParseHeader(string name, string value, IReadOnlyCollection<string> originalHeaderLines)
		{
			// Names with no registered definition fall back to a simple header that appends on
			// merge. The lookup ignores case.
			var header = _HeaderFactory.TryGetValue(name, out SmtpHeaderDefinition headerDefinition) ? headerDefinition.ParseValue(value) : SimpleSmtpHeader.Parse(name, value, SmtpHeaderMergeOption.Append);

			header.OriginalHeaderLines = originalHeaderLines;
			return header;
		}

		internal void SetOriginalHeaderLines(IReadOnlyCollection<string> lines)
		{
			// The lines can be set only once. A second call throws.
			if (OriginalHeaderLines != null)
			{
				throw new InvalidOperationException("The original header lines have already been set.");
			}

			OriginalHeaderLines = lines;
		}
		#endregion

		/// <summary>
		/// Gets an <see cref="Exception"/> for an invalid header value.
		/// </summary>
		/// <param name="headerName">The name of the header.</param>
		/// <param name="value">The value of the header.</param>
		/// <returns></returns>
		protected static Exception GetExceptionForInvalidHeaderValue(string headerName, string value)
		{
			return new InvalidMessageHeaderException("The value '" + value + "' is invalid for the header '" + headerName + "'.");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SmtpHeader"/> class.
		/// </summary>
		/// <param name="name">The name of the header.</param>
		protected SmtpHeader(string name)
		{
			Name = name;
		}
	}
}
