/*
 * Checks how a parsed mail is written back out: byte for byte when nothing changed, with only the
 * header rewritten when the subject changes, with repeated headers merged into one, with
 * encoded-word subjects read back as set, and after a downgrade to 7 bit. The downgrade checks
 * require ASCII-only bytes, short lines and the same decoded content. Each test turns text or
 * bytes into a Mail with Parse and back into bytes with Serialize. Where content is compared, the
 * output is parsed again, and every Mail is disposed when its test ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Brarebex.EvdaDor.Net.Smtp;

using Xunit;

using static Security.Tests.Mime.MailTestData;

namespace Security.Tests.Mime
{
    public class MailSerializationTests
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Each text is one theory case; the round trip compares the UTF-8 decoding of the
        /// serialized bytes with it, so any byte changed in writing fails the case.
        /// </summary>
        public static TheoryData<string> Mails => new TheoryData<string>
        {
            PlainText, MixedWithAttachment, NestedMessage, Signed, EightBit, WithTnefAttachment
        };

        [Theory]
        [MemberData(nameof(Mails))]
        public void UnchangedMail_IsWrittenByteForByte(string mailText)
        {
            using (var mail = Parse(mailText))
            {
                Assert.Equal(mailText, Encoding.UTF8.GetString(Serialize(mail)));
            }
        }

        [Fact]
        public void ChangedHeader_LeavesThePartsUnchanged()
        {
            using (var mail = Parse(MixedWithAttachment))
            {
                mail.Subject = "Changed";

                string output = Encoding.UTF8.GetString(Serialize(mail));

                // The top-level header ends at the first blank line, so everything from that
                // "\r\n\r\n" on, separator included, must come out exactly as it went in; only the
                // text before it may be rewritten.
                string parts = MixedWithAttachment.Substring(MixedWithAttachment.IndexOf("\r\n\r\n", StringComparison.Ordinal));
                Assert.EndsWith(parts, output);
                // Parsing the output again proves the rewritten header is still readable, not
                // merely different.
                Assert.Equal("Changed", Parse(output).Subject);
            }
        }

        [Fact]
        public void HeaderAddedTwice_IsMergedIntoOneHeader()
        {
            using (var mail = Parse(PlainText))
            {
                mail.Headers.Add("X-Test", "a");
                mail.Headers.Add("X-Test", "b");

                // Two Adds under one name leave a single header whose raw value joins both values
                // with a space, "a" and "b" giving "a b"; Assert.Single fails if a second X-Test
                // header remains.
                Assert.Equal("a b", Assert.Single(mail.Headers, header => header.Name == "X-Test").RawValue);
            }
        }

        [Fact]
        public void ChangedSubjectWithEncodedWords_IsReadBackAsSet()
        {
            // The subject holds umlauts, a question mark and an underscore (both special inside
            // encoded words), a character stored as a surrogate pair in .NET strings, and twenty
            // repeats of a word that make the header long enough to need folding.
            string subject = "Grüße? Ja_nein \U0001F600 " + string.Join(" ", Enumerable.Repeat("Grüße", 20));
            using (var mail = Parse(MixedWithAttachment))
            {
                mail.Subject = subject;

                Assert.Equal(subject, Parse(Encoding.UTF8.GetString(Serialize(mail))).Subject);
            }
        }

        /// <summary>
        /// Downgrade cases: two UTF-8 test mails, a Latin-1 body sent as 8bit, and a pure ASCII
        /// 7bit mail whose 1200-character line is still too long and must be re-encoded. The equals
        /// sign and the trailing space after "Grüsse" must be escaped if that part is written as
        /// quoted-printable.
        /// </summary>
        public static TheoryData<byte[]> EightBitMails => new TheoryData<byte[]>
        {
            Encoding.UTF8.GetBytes(EightBit),
            Encoding.UTF8.GetBytes(NestedMessage),
            Latin1.GetBytes(Lines(
                "Subject: latin-1",
                "Content-Type: text/plain; charset=iso-8859-1",
                "Content-Transfer-Encoding: 8bit",
                "",
                "Grüße = Grüsse ",
                "Köln",
                "")),
            Encoding.ASCII.GetBytes(Lines(
                "Subject: long line",
                "Content-Type: text/plain; charset=us-ascii",
                "Content-Transfer-Encoding: 7bit",
                "",
                new string('x', 1200),
                "end")),
        };

        [Theory]
        [MemberData(nameof(EightBitMails))]
        public void DowngradeTo7Bit_WritesSevenBitMailWithTheSameContent(byte[] input)
        {
            using (var mail = Parse(input))
            {
                // Taken before the downgrade, so the contents decoded from the original encodings
                // are compared with those decoded from the new ones.
                var expected = DecodedContents(mail);

                mail.DowngradeTo7Bit();
                byte[] output = Serialize(mail);

                Assert.True(mail.WasDowngradedTo7Bit);
                // Every byte must be below 128.
                Assert.All(output, b => Assert.True(b < 128, "8 bit byte in the output"));
                // Splitting on '\n' leaves the '\r' at the end of each line, so 999 allows 998
                // characters plus CR.
                Assert.All(Encoding.ASCII.GetString(output).Split('\n'), line => Assert.True(line.Length <= 999, "line too long"));
                using (var reparsed = Parse(output))
                {
                    Assert.Equal(expected, DecodedContents(reparsed));
                    // Only text and binary parts are checked, since container parts carry no
                    // content of their own to re-encode.
                    Assert.All(reparsed.GetAllMimeParts().Where(part => part is TextMimePart || part is BinaryMimePart),
                        part => Assert.DoesNotContain(part.Headers.TransferEncoding, new[] { TransferEncoding.EightBit, TransferEncoding.Binary }));
                }
            }
        }

        [Fact]
        public void DowngradeTo7Bit_LeavesSevenBitPartsAsTheyWere()
        {
            using (var mail = Parse(MixedWithAttachment))
            {
                mail.DowngradeTo7Bit();

                // The mail is already 7 bit, so the flag stays false and the output must equal the
                // input byte for byte.
                Assert.False(mail.WasDowngradedTo7Bit);
                Assert.Equal(MixedWithAttachment, Encoding.UTF8.GetString(Serialize(mail)));
            }
        }

        /// <summary>
        /// The decoded text or bytes of each leaf part, in order.
        /// </summary>
        private static List<string> DecodedContents(Mail mail)
        {
            // Text parts give their decoded string and binary parts the Base64 of their bytes, so
            // both kinds compare as strings in one list; any other part maps to null and is
            // filtered out.
            return mail.GetAllMimeParts()
                .Select(part => part is TextMimePart ? ReadText(part)
                    : part is BinaryMimePart ? Convert.ToBase64String(ReadBytes(part))
                    : null)
                .Where(content => content != null)
                .ToList();
        }
    }
}
