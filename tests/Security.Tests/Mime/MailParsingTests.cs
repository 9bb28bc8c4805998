/*
 * Checks that `Mail` turns raw bytes into the expected part types, and that it decodes headers,
 * transfer encodings and charsets into .NET strings and bytes. Most tests parse a fixture from
 * `MailTestData`; the theories build small mails inline with `Lines`. Each mail is disposed
 * through `using`.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Brarebex.EvdaDor.Net.Smtp;

using Xunit;

using static Security.Tests.Mime.MailTestData;

namespace Security.Tests.Mime
{
    public class MailParsingTests
    {
        [Fact]
        public void PlainTextMail_GivesHeadersAndDecodedText()
        {
            // In the fixture, the line ending in "=" is a quoted-printable soft break. That is why
            // "aus Köln" and "!" join with no CRLF between them, while the earlier hard line break
            // stays as CRLF.
            using (var mail = Parse(PlainText))
            {
                var text = Assert.IsType<TextMimePart>(mail.Content);
                Assert.Equal("Grüße aus Köln", mail.Subject);
                Assert.Equal("<1@example.com>", mail.MessageId);
                // The charset name is compared ignoring case, so any casing written by the parser
                // passes.
                Assert.Equal("iso-8859-1", text.Headers.ContentType.CharSet, ignoreCase: true);
                Assert.Equal("Schöne Grüße\r\naus Köln!", mail.TextBody.ReadToEnd());
            }
        }

        [Fact]
        public void MultipartMixed_GivesTextAndAttachment()
        {
            using (var mail = Parse(MixedWithAttachment))
            {
                // The quotes around the boundary parameter are stripped. The preamble line before
                // the first boundary does not become a part, so `Count` is 2.
                var multipart = Assert.IsType<MultipartMimePart>(mail.Content);
                Assert.Equal("outer-boundary", multipart.Headers.ContentType.Boundary);
                Assert.Equal("Report €", mail.Subject);
                Assert.Equal(2, multipart.Count);

                var text = Assert.IsType<TextMimePart>(multipart[0]);
                Assert.False(text.IsAttachment);
                Assert.Equal("Preis: 5 €, Straße", ReadText(text));

                var attachment = Assert.IsType<BinaryMimePart>(multipart[1]);
                Assert.True(attachment.IsAttachment);
                Assert.Equal("report.pdf", attachment.Filename);
                Assert.Equal("application/pdf", attachment.Headers.ContentType.MediaType);
                // The decoded attachment must keep the zero and 0xFF bytes exactly.
                Assert.Equal(Encoding.ASCII.GetBytes("%PDF-1.4\n").Concat(new byte[] { 0, 1, 2, 3, 0xFF }), ReadBytes(attachment));
            }
        }

        [Fact]
        public void NestedMessage_IsParsedAsMail()
        {
            using (var mail = Parse(NestedMessage))
            {
                var multipart = Assert.IsType<MultipartMimePart>(mail.Content);
                Assert.Equal("See below.", ReadText(multipart[0]));

                // The message/rfc822 part is parsed into a full `Mail` of its own. Its 8bit body
                // is decoded with its utf-8 charset.
                var nested = Assert.IsType<NestedMessageMimePart>(multipart[1]);
                Assert.Equal("hello", nested.Mail.Subject);
                Assert.Equal("Grüße von Carl", nested.Mail.TextBody.ReadToEnd());
            }
        }

        [Fact]
        public void MultipartSigned_GivesContentAndSignature()
        {
            using (var mail = Parse(Signed))
            {
                // `Protocol` comes from the Content-Type parameter. `Content` is the first part
                // and `Signature` the second.
                var signed = Assert.IsType<MultipartSignedMimePart>(mail.Content);
                Assert.Equal("application/pkcs7-signature", signed.Protocol);
                Assert.Equal("Signed text", ReadText(signed.Content));
                Assert.Equal("smime.p7s", signed.Signature.Filename);
                // The base64 line has 72 characters with two padding signs: 72 / 4 * 3 = 54, minus
                // 2, gives 52 bytes.
                Assert.Equal(52, ReadBytes(signed.Signature).Length);
            }
        }

        [Fact]
        public void TnefAttachment_IsReadIntoItsParts()
        {
            using (var mail = Parse(WithTnefAttachment))
            {
                var multipart = Assert.IsType<MultipartMimePart>(mail.Content);
                // The second part is recognised by its application/ms-tnef type and becomes a
                // `TnefMimePart` rather than a plain binary part.
                var tnef = Assert.IsType<TnefMimePart>(multipart[1]);

                // `GetChildren` reads the attachment out of the TNEF stream that `TnefFile.Create`
                // built. Exactly one child is expected.
                var child = Assert.Single(tnef.GetChildren());
                Assert.Equal("hello.txt", child.Filename);
                Assert.True(child.IsAttachment);
                Assert.Equal(TnefAttachmentContent, ReadBytes(child));
            }
        }

        /// <summary>
        /// Each transfer encoding and charset is decoded into the same text.
        /// </summary>
        [Theory]
        [InlineData("utf-8", "base64", "R3LDvMOfZSDigqw=")]
        [InlineData("utf-8", "quoted-printable", "Gr=C3=BC=C3=9Fe =E2=82=AC")]
        [InlineData("iso-8859-15", "quoted-printable", "Gr=FC=DFe =A4")]
        [InlineData("windows-1252", "base64", "R3L832UggA==")]
        [InlineData("utf-8", "8bit", "Grüße €")]
        public void TextPart_IsDecodedWithItsTransferEncodingAndCharset(string charset, string transferEncoding, string body)
        {
            // The mail has no MIME-Version header. Parsing must still honour Content-Type and
            // Content-Transfer-Encoding.
            string mailText = Lines(
                "Subject: test",
                "Content-Type: text/plain; charset=\"" + charset + "\"",
                "Content-Transfer-Encoding: " + transferEncoding,
                "",
                body);
            // Only the 8bit row has non-ASCII text in the body. It is encoded in its own charset;
            // every other row is pure ASCII.
            byte[] bytes = Encoding.GetEncoding(transferEncoding == "8bit" ? charset : "us-ascii").GetBytes(mailText);

            using (var mail = Parse(bytes))
            {
                Assert.Equal("Grüße €", mail.TextBody.ReadToEnd());
            }
        }

        /// <summary>
        /// Encoded words (RFC 2047) in unstructured headers, and RFC 2231 parameters, are decoded.
        /// </summary>
        [Theory]
        [InlineData("Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe?=\r\n =?utf-8?B?IOKCrA==?=", "Grüße €")]
        [InlineData("Subject: =?ISO-8859-1?q?caf=E9?= au lait", "café au lait")]
        [InlineData("Subject: plain  =?utf-8?Q?w=C3=B6rd?=", "plain  wörd")]
        public void EncodedWordsInSubject_AreDecoded(string header, string expected)
        {
            // The first row folds two encoded words across a line break. The second uses a
            // lowercase "q". The third checks that two spaces before an encoded word are kept.
            using (var mail = Parse(Lines(header, "Content-Type: text/plain", "", "x")))
            {
                Assert.Equal(expected, mail.Subject);
            }
        }

        [Fact]
        public void HeaderParameters_AreDecoded()
        {
            // The Content-Type name holds an encoded word inside quotes. The disposition uses the
            // starred form, with a charset and percent-escaped bytes.
            string mailText = Lines(
                "Content-Type: multipart/mixed; boundary=b",
                "",
                "--b",
                "Content-Type: application/octet-stream; name=\"=?utf-8?Q?B=C3=BCro.bin?=\"",
                "Content-Disposition: attachment; filename*=utf-8''Gr%C3%BC%C3%9Fe.bin",
                "",
                "x",
                "--b--");

            using (var mail = Parse(mailText))
            {
                var part = ((MultipartMimePart)mail.Content)[0];
                Assert.Equal("Büro.bin", part.Headers.ContentType.ContentName);
                Assert.Equal("Grüße.bin", part.Headers.ContentDisposition.FileName);
                // The two names differ, so this shows that `Filename` follows the disposition's
                // filename rather than the Content-Type name.
                Assert.Equal("Grüße.bin", part.Filename);
            }
        }
    }
}
