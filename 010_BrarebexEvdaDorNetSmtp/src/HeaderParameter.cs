using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Encapsulates the definition of a header parameter for a structured header.
	/// </summary>	
	public sealed class HeaderParameter
	{
		/// <summary>
		/// Any character outside this set forces quoting. Inside the class, "+-/" is a range that
		/// also takes in ',' and '.'.
		/// </summary>
		private static readonly Regex _NonAtomFinderRegex =
			new Regex(@"[^a-zA-Z0-9!#$%&'*+-/=?^_`{|}~]",
				RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Ctor. Creates a new <see cref="HeaderParameter"/> instance with the specified 
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value. This value will be quoted.</param>
		/// <param name="quoting">The quoting rules.</param>
		public HeaderParameter(string name, string value, HeaderValueQuoting quoting = HeaderValueQuoting.WhenRequired)
		{
			if (string.IsNullOrEmpty(name))
			{
				// Rejects both null and empty names; the value may be null.
				throw new ArgumentNullException(nameof(name));
			}

			Name = name;
			Value = value;
			Quoting = quoting;
		}

		/// <summary>
		/// Gets the name of the parameter.
		/// </summary>
		public string Name { get; }
		/// <summary>
		/// Gets the value of the parameter.
		/// </summary>
		public string Value { get; }

		/// <summary>
		/// Gets how the value will be quoted.
		/// </summary>
		public HeaderValueQuoting Quoting { get; }

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return Name + "=\"" + Value + "\"; ";
		}

		/// <summary>
		/// Yields the parameter as folded lines. An empty string means "start a new line";
		/// following lines begin with a space as a continuation.
		/// </summary>
		internal IEnumerable<string> Serialize(int bytesLeftOnFirstLine, int maxLineLength, bool isLastParameter, bool isFirstLine)
		{
			if (bytesLeftOnFirstLine > maxLineLength)
			{
				throw new ArgumentException(@"bytesLeftOnFirstLine must smaller than or equal to maxLineLength", nameof(bytesLeftOnFirstLine));
			}

			Encoding utf8 = Encoding.UTF8;

			StringBuilder sb = new StringBuilder();
			// Yields "=?utf-8?Q?", the encoded-word prefix used when the value needs
			// quoted-printable encoding.
			sb.AppendFormat($"=?{utf8.HeaderName}?Q?");
			string encodingPrefix = sb.ToString();
			sb.Length = 0;

			bool needsQuoting = Quoting == HeaderValueQuoting.Always || _NonAtomFinderRegex.IsMatch(Value);
			// Quotes are escaped before encoding, so the escape backslashes are encoded too.
			string quotedValue = Value.Replace("\"", "\\\"");

			if (needsQuoting)
			{
				sb.Append("\"");
			}

			bool isEncodingRequired = QuotedPrintableEncoder.IsEncodingRequired(quotedValue);
			if (isEncodingRequired)
			{
				sb.Append(encodingPrefix);
				QuotedPrintableEncoder.Encode(quotedValue, utf8, sb);
				sb.AppendFormat($"?=");
			}
			else
			{
				sb.Append(quotedValue);
			}

			if (needsQuoting)
			{
				sb.Append("\"");
			}

			if (!isLastParameter)
			{
				sb.Append(";");
			}

			// The name and '=' are counted separately so the value can move to its own line when
			// the whole does not fit.
			string prefix = $@"{Name}=";
			int valueLength = sb.Length;
			// Parameter is on one line
			if (prefix.Length + valueLength <= maxLineLength)
			{
				bool isParameterOnNewLine = false;
				// If paramater doesn't fit on first line then put it on a new one.
				if (prefix.Length + valueLength > bytesLeftOnFirstLine)
				{
					yield return string.Empty;
					isParameterOnNewLine = true;
					isFirstLine = false;
				}

				sb.Insert(0, prefix);

				if (isParameterOnNewLine && !isFirstLine)
				{
					sb.Insert(0, " ");
				}

				yield return sb.ToString();
				yield break;
			}

			// prefix smaller than than left space on current line
			if (prefix.Length < bytesLeftOnFirstLine)
			{
				yield return prefix;
				sb.Insert(0, " ");
				valueLength++;
			}
			// Value on next line
			else
			{
				yield return string.Empty;

				// prefix and value exceed the maximum line length
				if ((valueLength + prefix.Length + 1) > maxLineLength)
				{
					yield return " " + prefix;
					sb.Insert(0, " ");
					valueLength++;
				}
				else
				{
					sb.Insert(0, prefix);
					sb.Insert(0, " ");
					valueLength += prefix.Length + 1;
				}
			}

			// Identify, where can be broken:
			// 0 = Break always
			// 1, 2, 3 = Break if required. 
			// 1: Alphabetic character
			// 2, Linear-White-Space
			// 3: Special character
			// 255 = never break
			byte[] lineBreakPenalties = new byte[sb.Length];

			for (int i = 0; i < lineBreakPenalties.Length; i++)
			{
				// The encoding header is longer than the line remained, so we can't break early in the encoding header
				if (isEncodingRequired && prefix.Length >= bytesLeftOnFirstLine && i < prefix.Length)
				{
					// Do not break inside the encoding header
					lineBreakPenalties[i] = 255;
				}
				else
				{
					// Break on all whitespaces, never inside words
					lineBreakPenalties[i] = (byte) (char.IsWhiteSpace(sb[i]) ? 0 : 255);
				}
			}

			int valueStart = 0;

			// Value on next line
			while (true)
			{
				// Never past the last character; with encoding, two more are kept back so the
				// closing "?=" stays on its line.
				int valueEnd = Math.Min(valueStart + maxLineLength, sb.Length - 1);

				// If we encode the value, the end is dangling encoding footer ("?="), so we break before that
				if (isEncodingRequired)
				{
					valueEnd -= 2;
				}

				// The last value fits on one line
				if ((sb.Length - valueStart) < maxLineLength)
				{
					if ((sb.Length - valueStart) > 0)
					{
						yield return sb.ToString(valueStart, sb.Length - valueStart);
					}

					yield break;
				}

				// We shouldn't break inside the encoding header when we can't insert empty lines
				int absoluteMinimum = valueStart +
									  // Only if encoding present
									  (isEncodingRequired ? encodingPrefix.Length : 0) +
									  // Basic requirements (quotes, =, space, ?Q?, ?=, space)
									  5;

				// Find a possible line break
				while (valueStart + valueEnd > absoluteMinimum &&
					   valueStart + valueEnd < lineBreakPenalties.Length &&
					   lineBreakPenalties[valueStart + valueEnd] != 0)
				{
					valueEnd--;
				}

				// If nothing found until minimum length, search backwards
				if (valueStart + valueEnd == absoluteMinimum)
				{
					// Line ends with dangling header
					valueEnd = valueLength - valueStart - 2;

					while (valueStart + valueEnd > absoluteMinimum &&
						   lineBreakPenalties[valueStart + valueEnd] != 0)
					{
						valueEnd--;
					}

					// The encoded string is completely dangling. Not pretty but valid, as mail clients
					// are allowed to break the line inside lines. The breaking line must start with a space though.
					if (valueStart + valueEnd == absoluteMinimum)
					{
						// With no break point at all, the rest is emitted as one overlong line.
						valueEnd = valueLength;
					}
				}

				yield return sb.ToString(valueStart, valueEnd - valueStart);

				valueStart = valueEnd + 1;

				// Last line
				if (valueStart >= sb.Length)
				{
					yield break;
				}

				// Each continuation line starts with a space, as header folding requires.
				sb.Insert(valueStart, " ");
			}
		}
	}
}
