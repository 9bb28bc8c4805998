namespace Brarebex.EvdaDor.Net.Smtp
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Extension methods for <see cref="TransferEncoding"/>.
    /// </summary>
    public static class TransferEncodingNames
    {
        /// <summary>
        /// The <see cref="TransferEncoding.Base64"/> header value.
        /// </summary>
        public const string Base64 = "BASE64";

        /// <summary>
        /// The <see cref="TransferEncoding.EightBit"/> header value.
        /// </summary>
        public const string EightBit = "8BIT";

        /// <summary>
        /// The <see cref="TransferEncoding.Binary"/> header value.
        /// </summary>
        public const string Binary = "BINARY";

        /// <summary>
        /// The <see cref="TransferEncoding.QuotedPrintable"/> header value.
        /// </summary>
        public const string QuotedPrintable = "QUOTED-PRINTABLE";

        /// <summary>
        /// The <see cref="TransferEncoding.SevenBit"/> header value.
        /// </summary>
        public const string SevenBit = "7BIT";

        /// <summary>
        /// The <see cref="TransferEncoding.UUEncode"/> header value.
        /// </summary>
        public const string UUEncode = "UUENCODE";

        /// <summary>
        /// Converts a transfer encoding to the corresponding name that can be used in a Content-Transfer-Encoding mime header.
        /// </summary>
        /// <param name="transferEncoding">Transfer encoding to get the name for.</param>
        /// <returns>Name of the transfer encoding.</returns>
        public static string ToMimeString(this TransferEncoding transferEncoding)
        {
            // UUEncode is not a standard MIME transfer encoding but is still mapped, so that
            // headers parsed with it can be written back out.
            switch (transferEncoding)
            {
                case TransferEncoding.Base64:
                    return TransferEncodingNames.Base64;
                case TransferEncoding.EightBit:
                    return TransferEncodingNames.EightBit;
                case TransferEncoding.QuotedPrintable:
                    return TransferEncodingNames.QuotedPrintable;
                case TransferEncoding.SevenBit:
                    return TransferEncodingNames.SevenBit;
                case TransferEncoding.Binary:
                    return TransferEncodingNames.Binary;
                case TransferEncoding.UUEncode:
                    return TransferEncodingNames.UUEncode;
                default:
                    // Only values outside the defined enum reach this branch, and they throw
                    // instead of producing an empty header value.
                    throw new InvalidEnumArgumentException(nameof(transferEncoding), (int)transferEncoding, typeof(TransferEncoding));
            }
        }
    }

    /// <summary>
    /// Implements the Content-Transfer-Encoding SMTP header.
    /// </summary>
    public class TransferEncodingSmtpHeader : UnstructuredHeader
    {
        /// <summary>
        /// The name of the MIME header.
        /// </summary>
        public const string HeaderName = "Content-Transfer-Encoding";

        /// <summary>
        /// Gets the encoding.
        /// </summary>
        public TransferEncoding TransferEncoding { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferEncodingSmtpHeader"/> class.
        /// </summary>
        /// <param name="encoding">The encoding of the content.</param>
        public TransferEncodingSmtpHeader(TransferEncoding encoding)
            : base(HeaderName, GetRawValue(encoding))
        {
            TransferEncoding = encoding;
        }

        private static string GetRawValue(TransferEncoding encoding)
        {
            // This mapping must stay in step with ToMimeString, since both produce the same header
            // text.
            switch (encoding)
            {
                case TransferEncoding.Base64:
                    return TransferEncodingNames.Base64;
                case TransferEncoding.EightBit:
                    return TransferEncodingNames.EightBit;
                case TransferEncoding.QuotedPrintable:
                    return TransferEncodingNames.QuotedPrintable;
                case TransferEncoding.SevenBit:
                    return TransferEncodingNames.SevenBit;
                case TransferEncoding.Binary:
                    return TransferEncodingNames.Binary;
                case TransferEncoding.UUEncode:
                    return TransferEncodingNames.UUEncode;
                default:
                    throw new InvalidEnumArgumentException(nameof(encoding), (int)encoding, typeof(TransferEncoding));
            }
        }

        /// <summary>
        /// The default value of the header.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly TransferEncodingSmtpHeader Default = new TransferEncodingSmtpHeader(TransferEncoding.SevenBit);

        /// <summary>
        /// Parses a raw value of the Content-Transfer-Encoding header.
        /// </summary>
        /// <param name="rawValue">The raw value of the header.</param>
        /// <returns>An instance of the <see cref="TransferEncodingSmtpHeader"/> class.</returns>
        public static TransferEncodingSmtpHeader Parse(string rawValue)
        {
            // A missing or empty value means 7bit, which is the MIME default when no encoding is
            // given.
            if (rawValue.IsNullOrEmpty())
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.SevenBit);
            }

            // Whitespace around the value is trimmed, so " base64 " parses as Base64; the
            // comparisons below ignore case.
            rawValue = rawValue.Trim();

            if (rawValue.Equals("7BIT", StringComparison.OrdinalIgnoreCase))
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.SevenBit);
            }

            if (rawValue.Equals("8BIT", StringComparison.OrdinalIgnoreCase))
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.EightBit);
            }

            if (rawValue.Equals("QUOTED-PRINTABLE", StringComparison.OrdinalIgnoreCase))
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.QuotedPrintable);
            }

            if (rawValue.Equals("BASE64", StringComparison.OrdinalIgnoreCase))
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.Base64);
            }

            if (rawValue.Equals("BINARY", StringComparison.OrdinalIgnoreCase))
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.Binary);
            }

            if (rawValue.Equals("UUENCODE", StringComparison.OrdinalIgnoreCase))
            {
                return new TransferEncodingSmtpHeader(TransferEncoding.UUEncode);
            }

            // Unknown tokens, for example "x-custom", fall back to 7bit instead of failing the
            // parse of the message.
            return new TransferEncodingSmtpHeader(TransferEncoding.SevenBit);
        }

        /// <summary>
        /// Merges this header with an existing one.
        /// </summary>
        /// <param name="existingHeader">The header which already existed in the collection.</param>
        /// <returns>The merged header.</returns>
        public override SmtpHeader Merge(SmtpHeader existingHeader)
        {
            // A later Content-Transfer-Encoding header always replaces the one already in the
            // collection; the two values are never combined.
            return this;
        }

        /// <summary>
        /// Returns a <see cref="SmtpHeaderDefinition{T}"/> instance to parse the value of a
        /// Content-Transfer-Encoding header.
        /// </summary>
        /// <returns>A definition to extract the value of the header.</returns>
        public static SmtpHeaderDefinition<TransferEncodingSmtpHeader> Create()
        {
            // The header name argument is ignored, and only the raw value decides the result.
            return new SmtpHeaderDefinition<TransferEncodingSmtpHeader>(
                HeaderName,
                (n, v) => Parse(v));
        }
    }
}
