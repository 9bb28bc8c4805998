using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using Brarebex.EvdaDor.Text;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A mime part that serializes calendar entries with line endings not recommended inside calendar entries.
	/// </summary>
	public class CalendarMimePart : TextMimePart
	{
		/// <summary>
		/// Matches a line break followed by a space or tab, i.e. a folded continuation, so removing
		/// it joins folded lines back together.
		/// </summary>
		private static readonly Regex FoldingLineBreak = new Regex("\r?\n[\t ]", RegexOptions.Compiled);

		/// <summary>
		/// Maximum characters per serialized calendar line, continuation space included.
		/// </summary>
		private const int LineLength = 75;

		internal CalendarMimePart(SmtpHeaderCollection headers) : base(headers)
		{ }

		/// <summary>
		/// Does almost nothing.
		/// </summary>
		private CalendarMimePart()
		{ }

		/// <summary>
		/// Gets a text reader for reading the content. Overrides the default content reader
		/// so serialized calendar entries contain no folding line breaks.
		/// </summary>
		/// <returns>
		/// A <see cref="TextReader"/> instance with enough methods to read the content.
		/// </returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
			Justification = "Text reader will be disposed by the caller.")]
		public override TextReader GetContentReader()
		{
			// Returned content is unfolded, so callers see each logical calendar line on one line.
			using (TextReader inner = base.GetContentReader())
			{
				string content = FoldingLineBreak.Replace(inner.ReadToEnd(), string.Empty);
				return new StringReader(content);
			}
		}

		/// <summary>
		/// Gets the content of the MIME part as <see cref="TextReader"/>. This content will be serialized.
		/// Removes empty lines and breaks lines longer than 75 characters.
		/// </summary>
		/// <returns>
		/// The content of the MIME part as <see cref="TextReader"/>.
		/// </returns>
		protected override TextReader GetContentReaderForSerialization()
		{
			// The pooled builder is handed back by ToStringAndFree below; an exception inside the
			// loop leaves it unreturned.
			PooledStringBuilder sb = PooledStringBuilder.GetInstance();

			using (TextReader inner = base.GetContentReader())
			{
				foreach (string line in inner.ReadLines())
				{
					if (line.Length <= LineLength)
					{
						sb.Builder.AppendLine(line);
					}
					else
					{
						// Despite the name, this counts characters already copied from the line.
						int remainingChars = 0;
						while (remainingChars < line.Length)
						{
							// Continuation lines start with a space and so carry one character
							// less: a 160 character line becomes 75, 1+74 and 1+11.
							string prefix = remainingChars > 0 ? " " : string.Empty;
							int copyLength = System.Math.Min(line.Length - remainingChars, LineLength - prefix.Length);
							string content = prefix + line.Substring(remainingChars, copyLength);
							sb.Builder.AppendLine(content);
							remainingChars += copyLength;
						}
					}
				}
			}

			TextReader reader = new StringReader(sb.ToStringAndFree());

			return reader;
		}
		
		/// <summary>
		/// Uses the private parameterless constructor, so cloning starts with no headers.
		/// </summary>
		protected override MimePart CreateInstanceForCloning()
		{
			return new CalendarMimePart();
		}
	}
}
