/*
 * Decodes quoted-printable text one line at a time. Decode joins soft-broken lines (those ending
 * in '=') in a buffer until a hard line arrives, then passes the joined text to the base
 * TextDecoder; Close flushes any text still buffered. FlushLine decodes each line with
 * TransferEncodingTool, keeps the detected source encoding up to date, strips trailing spaces and
 * reports whether a line break follows.
 */
using System;
using System.IO;
using System.Text;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
    internal sealed class QuotedPrintableDecoder : TextDecoder
    {
        private readonly StringBuilder _Buffer = new StringBuilder();

        public QuotedPrintableDecoder(Stream stream, Encoding encoding, Predicate<string> lineFilter, Encoding targetEncoding) : base(stream, lineFilter, targetEncoding)
        {
            DetectedSourceEncoding = encoding;
        }

        public override void Decode(string input)
        {
            if (input == null)
                return;

            // For example, "abc=" followed by "def" reaches the base decoder as "abcdef".
            if (input.Length > 0 && input[input.Length - 1] == '=')
            {
                _Buffer.Append(input, 0, input.Length - 1);
                return;
            }

            _Buffer.Append(input);
            base.Decode(_Buffer.ToString());
            _Buffer.Clear();
        }

        public override void Close()
        {
            // A soft-broken last line that never got a following line is still decoded.
            if (_Buffer.Length > 0)
            {
                base.Decode(_Buffer.ToString());
            }

            base.Close();
        }

        protected override void FlushLine(string input, bool isLastLine)
        {
            Encoding detectedSourceEncoding = DetectedSourceEncoding;

            string decoded = TransferEncodingTool.DecodeQuotedPrintable(input, false, FallbackSourceEncoding, ref detectedSourceEncoding);

            DetectedSourceEncoding = detectedSourceEncoding;

            StringBuilder builder = new StringBuilder(decoded);
            int end = builder.Length - 1;

            // Trailing spaces are removed, so a decoded "hi  " becomes "hi".
            while (end >= 0 && builder[end] == ' ')
            {
                end--;
            }

            if (end >= 0)
            {
                builder.Length = end + 1;
            }

            bool endsWithLineBreak;
            if (input.Length > 0 && input[input.Length - 1] == '=')
            {
                builder.Length--;
                endsWithLineBreak = false;
            }
            else
            {
                // Every line except the last is reported as ending with a line break.
                endsWithLineBreak = !isLastLine;
            }

            FlushString(builder.ToString(), endsWithLineBreak);
        }
    }
}
