/*
 * Holds a header made of a main value plus named parameters and converts between that form and
 * text. TryParse decodes the input, fills the main value and parameters from regex matches, and
 * reassembles RFC 2231 split or charset-encoded parameters. It then stores the input, after which
 * SetParameterValue and RemoveParameter throw. RawValue and ToString write the current state on
 * one line, while Serialize folds it into lines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public abstract class StructuredHeader : SmtpHeader
	{
		/// <summary>
		/// One match per parameter: optional keyword, optional RFC 2231 "*", "*n" or "*n*" marker,
		/// then a quoted or bare value up to ';', whitespace or end. The index group takes one or
		/// more digits.
		/// </summary>
		private static readonly Regex _StructuredHeaderFieldRegex = new Regex(
			"(?:(?<keyword>[a-zA-Z0-9][a-zA-Z0-9\\-]*?)\\s*(?<extended>\\*(?<extendedIndex>\\d+)?\\*?)?=\\s*)?" + @"(?:""(?<value>(?:""|(\\""|[^""]))*?)(?:""|$)" + @"|(?<value>[\x21\x23-\x3a\x3c-\x7e\s]*))" + "(?:\\\"?)\\s*(?:;\\s*|\\s+|$)",
			RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant
		);

		/// <summary>
		/// Translates "Cp"-prefixed charset names, matched case-insensitively, into names
		/// Encoding.GetEncoding accepts; GetMappedCharset passes unlisted names through unchanged.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, string> CharsetMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{"Cp737", "ibm737"},
			{"Cp775", "ibm775"},
			{"Cp874", "windows-874"},
			{"Cp1250", "windows-1250"},
			{"Cp1251", "windows-1251"},
			{"Cp1252", "windows-1252"},
			{"Cp1253", "windows-1253"},
			{"Cp1254", "windows-1254"},
			{"Cp1257", "windows-1257"}
		};

		/// <summary>
		/// Parameters are keyed by name without regard to case, so "Charset" and "charset" are one
		/// entry. The field is not readonly because ImportParameters swaps in a new collection.
		/// </summary>
		private KeyedCollection<string, HeaderParameter> _Parameters = new KeyedCollection<string, HeaderParameter>(p => p.Name, StringComparer.OrdinalIgnoreCase, null);

		protected StructuredHeader(string name)
			: base(name)
		{
		}

		public override string RawValue
		{
			get
			{
				var result = new StringBuilder();
				SerializeValue(result);
				return result.ToString();
			}
		}

		protected abstract string MainValue { get; set; }

		/// <inheritdoc />
		public override string ToString()
		{
			var result = new StringBuilder();

			result.Append(Name);
			result.Append(": ");

			SerializeValue(result);

			return result.ToString();
		}

		/// <summary>
		/// Set only at the end of a successful TryParse. Once it is non-null, the header counts as
		/// parsed input and refuses changes.
		/// </summary>
		private string OriginalString { get; set; }

		internal override IEnumerable<string> Serialize()
		{
			// Prepare
			var buffer = new StringBuilder();
			var mainValue = MainValue;

			// Output name and main value
			buffer.AppendFormat("{0}: ", Name);

			// An empty main value writes neither the value nor the ';', so the parameters follow
			// "Name: " directly.
			if (mainValue.IsNotNullOrEmpty())
			{
				buffer.Append(mainValue);
				buffer.Append(";");
			}

			// OrderBy is stable, so parameters with equal keys keep their collection order; the
			// default key of 0 leaves the order unchanged.
			var orderedParameters = _Parameters.OrderBy(GetParameterOrder).ToList();
			var isFirst = true;

			for (int i = 0; i < orderedParameters.Count; i++)
			{
				var isLast = i == orderedParameters.Count - 1;
				var parameter = orderedParameters[i];

				if (buffer.Length > 0 && buffer[buffer.Length - 1] != ' ')
					buffer.Append(" ");

				// Room left on the current line, e.g. after "Content-Type: text/plain; " (26
				// characters) a parameter gets 51.
				var remainingLength = 77 - buffer.Length;

				// The parameter may come back as several pieces. The first continues the current
				// line, the last starts the next buffer, and any in between are whole lines.
				var serializedParameter = parameter.Serialize(remainingLength, 77, isLast, isFirst).ToArray();

				// Impossible to fit anything due to restricted line width
				if (!serializedParameter.Any())
				{
					continue;
				}

				buffer.Append(serializedParameter[0]);

				if (serializedParameter.Length == 1)
					continue;

				// We have more serialized parameters. Emit current line.
				yield return buffer.ToString();

				// Emit all but the last serialized output
				for (int j = 1; j < serializedParameter.Length - 1; j++)
				{
					yield return serializedParameter[j];
				}

				// Start new output with rest
				buffer.Clear();
				buffer.Append(serializedParameter[serializedParameter.Length - 1]);

				// Cleared only once a parameter has spilled onto a new line, so every parameter
				// before that point is passed isFirst = true.
				isFirst = false;
			}

			// Flush remaining bytes
			if (buffer.Length > 0)
				yield return buffer.ToString();
		}

		/// <summary>
		///     Defines the order of parameters when serializing
		///     This function may be overriden by implementations to
		///     define an ordering of the parameters.
		/// </summary>
		/// <param name="p">The <see cref="HeaderParameter" /> to define the order for</param>
		/// <returns>An integer to define the order for parameters</returns>
		protected virtual int GetParameterOrder(HeaderParameter p)
		{
			return 0;
		}

		/// <summary>
		/// Builds the unfolded one-line form from the current state, not from the parsed input. The
		/// ';' is dropped when no parameter follows, e.g. "text/plain" rather than "text/plain;".
		/// </summary>
		private void SerializeValue(StringBuilder output)
		{
			output.Append(MainValue);
			output.Append(";");

			foreach (var parameter in _Parameters)
			{
				output.Append(" ");
				output.Append(parameter);
			}

			// primary value does not end with ';' and nothing follows ... clean line-end
			if (output[output.Length - 1] == ';')
				output.Length--;
		}

		/// <summary>
		/// Replaces any parameter of that name, and a null value leaves it removed, so null deletes
		/// the parameter. Throws once the header came from parsed input.
		/// </summary>
		protected void SetParameterValue(string parameterName, [CanBeNull] string value, HeaderValueQuoting quoting = HeaderValueQuoting.WhenRequired)
		{
			if (string.IsNullOrEmpty(parameterName))
				throw new ArgumentNullException("parameterName");

			EnsureHeaderIsModifiable();

			if (_Parameters.Contains(parameterName))
				_Parameters.Remove(parameterName);

			if (value != null)
				_Parameters.Add(new HeaderParameter(parameterName, value, quoting));
		}

		protected void RemoveParameter(string parameterName)
		{
			if (string.IsNullOrEmpty(parameterName))
				throw new ArgumentNullException("parameterName");

			EnsureHeaderIsModifiable();

			if (_Parameters.Contains(parameterName))
				_Parameters.Remove(parameterName);
		}

		private void EnsureHeaderIsModifiable()
		{
			if (OriginalString != null)
				throw new InvalidOperationException("This instance was created from an existing input and cannot be changed.");
		}

		public bool TryGetParameterValue(string parameterName, out string value)
		{
			HeaderParameter parameter;
			if (_Parameters.TryGetItem(parameterName, out parameter))
			{
				value = parameter.Value;
				return true;
			}

			value = null;
			return false;
		}

		protected string GetParameterValue(string name, string defaultValue = null)
		{
			HeaderParameter parameter;
			return _Parameters.TryGetItem(name, out parameter) ? parameter.Value : defaultValue;
		}

		/// <summary>
		/// Returns false only when the regex finds no first match; null or empty input throws
		/// instead.
		/// </summary>
		protected bool TryParse(string input)
		{
			if (string.IsNullOrEmpty(input))
				throw new ArgumentNullException("input");

			input = DecodeValue(input);

			var match = HeaderParseRegex.Match(input);

			if (!match.Success)
			{
				return false;
			}

			var extendedParts = new ConcurrentDictionary<string, ConcurrentDictionary<int, string>>();

			var first = true;
			do
			{
				if (match.Success)
				{
					// Plain Value w/o Keyword
					if (!match.Groups["keyword"].Success)
					{
						// Only an unnamed value in the first match becomes the main value; later
						// unnamed values are dropped.
						if (first)
						{
							MainValue = SanitizeValue(match.Groups["value"].Value);
						}
					}
					// Keyword with optional extended indicator and optional extended index
					else
					{
						var keyword = match.Groups["keyword"].Value;
						var value = SanitizeValue(match.Groups["value"].Value);
						var isExtended = match.Groups["extended"].Value.IsNotNullOrEmpty();

						// The digits after '*' give the section number, e.g. "title*2*=..." yields
						// 2; a bare "title*=..." has no digits and uses 0.
						var extendedIndex =
							isExtended
							&& int.TryParse(match.Groups["extendedIndex"].Value, out int parsedIndex) ?
							parsedIndex
							: 0;

						if (isExtended)
						{
							extendedParts.AddOrUpdate(
								keyword,
								s =>
								{
									var extendedContainer = new ConcurrentDictionary<int, string>();
									extendedContainer.TryAdd(extendedIndex, value);
									return extendedContainer;
								},
								(s, dictionary) =>
								{
									// Sections are collected per keyword by index; a repeated
									// index appends to the text already stored there.
									dictionary.AddOrUpdate(extendedIndex, index => value, (index, existingValue) => existingValue + value);
									return dictionary;
								}
							);
						}
						else if (!_Parameters.Contains(keyword))
						{
							_Parameters.Add(new HeaderParameter(keyword, value));
						}
					}

					match = match.NextMatch();
					first = false;
				}
			} while (match.Success);

			// Merge extended parts
			foreach (var extendedPart in extendedParts)
			{
				var keyword = extendedPart.Key;
				// Sections are joined in index order, so "title*1" text follows "title*0" text
				// whatever order they arrived in.
				var value = extendedPart.Value.OrderBy(x => x.Key).Select(x => x.Value).Join("");
				// The text splits on apostrophes into at most three pieces: charset, language and
				// content, with any further apostrophes staying in the content. With fewer than
				// two apostrophes the joined text is used as is.
				var valueParts = value.Split(new[] {'\''}, 3);

				if (valueParts.Length > 2)
				{
					var charset = valueParts[0];
					var content = valueParts[2];

					Encoding encoding;
					try
					{
						encoding = Encoding.GetEncoding(GetMappedCharset(charset));
					}
					catch (Exception)
					{
						encoding = Encoding.ASCII;
					}

					value = PercentDecode(content, encoding);
				}

				_Parameters.AddOrReplace(new HeaderParameter(keyword, value));
			}

			// Add entire header as OriginalString
			OriginalString = input;

			return true;
		}

		protected virtual Regex HeaderParseRegex
		{
			get { return _StructuredHeaderFieldRegex; }
		}

		private static string SanitizeValue(string value)
		{
			// Replace escaped quotes
			var ret = value.Replace("\\\"", "\"");

			// Remove Quotes when required
			if (ret.Length > 1
				&& ret.StartsWith("\"")
				&& ret.EndsWith("\""))
			{
				// Strips one pair of surrounding quotes only when both ends have one and the value
				// is at least two characters long, so a lone '"' stays.
				ret = ret.Substring(1, ret.Length - 2);
			}

			return ret;
		}

		private static string GetMappedCharset(string charset)
		{
			if (!CharsetMapping.TryGetValue(charset, out string mappedCharset))
				return charset;
			return mappedCharset;
		}

		protected void ImportParameters([NotNull] StructuredHeader sourceHeader)
		{
			if (sourceHeader == null)
				throw new ArgumentNullException("sourceHeader");

			// The source's parameters are added or replaced by name in a new collection built with
			// the current ones passed in, so the source wins on name clashes. The new collection
			// is then swapped in.
			var newParameters = new KeyedCollection<string, HeaderParameter>(p => p.Name, StringComparer.OrdinalIgnoreCase, _Parameters);
			sourceHeader._Parameters.Foreach(newParameters.AddOrReplace);
			_Parameters = newParameters;
		}

		/// <summary>
		/// Turns each "%XX" into that byte and every other character into its low byte, then
		/// decodes all the bytes with the given encoding, so "caf%C3%A9" in UTF-8 yields "café". A
		/// '%' without two hex digits after it is kept literally.
		/// </summary>
		private static string PercentDecode(string input, Encoding encoding)
		{
			using (var ms = new MemoryStream())
			using (var bw = new BinaryWriter(ms, encoding))
			{
				for (var i = 0; i < input.Length; i++)
				{
					var c = input[i];

					byte b;

					if (c == '%' && i < input.Length - 2 && input[i + 1].IsHexDigit() && input[i + 2].IsHexDigit())
					{
						b = byte.Parse(input.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
						bw.Write(b);
						i += 2;
					}
					else
					{
						b = (byte) c;
						bw.Write(b);
					}
				}

				bw.Flush();
				ms.Flush();

				return encoding.GetString(ms.ToArray());
			}
		}
	}
}
