using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Represents a recipient list (To, Cc, Bcc).
    /// </summary>
    /// <remarks>
    /// This header class allows raw input and may supply comma-delimited lists on serialization.
    /// </remarks>
    public sealed class RecipientAddressSmtpHeader : SimpleSmtpHeader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecipientAddressSmtpHeader"/> class.
        /// </summary>
        /// <param name="name">Header name.</param>
        /// <param name="rawValue">Header value.</param>
        public RecipientAddressSmtpHeader(string name, string rawValue)
            : base(name, rawValue, SmtpHeaderMergeOption.ReplaceExisting, LineBreakHandling.Hard)
        {
            // The original header lines are set from the tokenized raw value, so a later
            // serialization starts from the same line layout.
            SetOriginalHeaderLines(Serialize().ToList());
        }

        /// <summary>
        /// Creates a new header definition (factory) for this class.
        /// </summary>
        /// <param name="name">Header name.</param>
        public static SmtpHeaderDefinition<RecipientAddressSmtpHeader> Create(string name)
        {
            return new SmtpHeaderDefinition<RecipientAddressSmtpHeader>(name, Parse);
        }

        private static RecipientAddressSmtpHeader Parse(string name, string value)
        {
            // The encoded value is decoded first, so RawValue holds decoded text.
            value = DecodeValue(value);
            return new RecipientAddressSmtpHeader(name, value);
        }

        internal override IEnumerable<string> Serialize()
        {
            return Serialize(RawValue, TokenizeValue);
        }

        private static IEnumerable<string> TokenizeValue(string value)
        {
            // Text outside a match is dropped, for example a lone quote with no closing quote.
            return _TokenizerRegex.Matches(value).Cast<Match>().Select(match => match.Value);
        }

        // Tokens: quoted strings, "<...>" addresses, plain text up to a quote or comma, and commas.
        private static readonly Regex _TokenizerRegex = new Regex(
            string.Format(System.Globalization.CultureInfo.InvariantCulture, @"\"".*?\""|\<.*?\>|[^\"",]+|,"),
            RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
    }
}
