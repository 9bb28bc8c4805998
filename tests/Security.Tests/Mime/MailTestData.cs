/*
 * Holds the mails that the MIME tests parse, each built as a CRLF-joined string, plus helpers to
 * parse, serialise and read parts. `Parse(string)` encodes as UTF-8, so any non-ASCII character in
 * an 8bit fixture becomes UTF-8 bytes. The byte-for-byte tests rely on each fixture matching what
 * the writer produces, including whether it ends with a CRLF.
 */
using System;
using System.IO;
using System.Text;

using Brarebex.EvdaDor.Net.Smtp;

namespace Security.Tests.Mime
{
    /// <summary>
    /// The mails the tests parse, and the helpers to parse and write them.
    /// </summary>
    internal static class MailTestData
    {
        /// <summary>
        /// The subject is an encoded word in Q form, where "_" stands for a space. In the body, the
        /// line ending in "=" is a soft break.
        /// </summary>
        public static readonly string PlainText = Lines(
            "From: Anna <anna@example.com>",
            "To: bob@example.com",
            "Subject: =?iso-8859-1?Q?Gr=FC=DFe_aus_K=F6ln?=",
            "Message-Id: <1@example.com>",
            "MIME-Version: 1.0",
            "Content-Type: text/plain; charset=iso-8859-1",
            "Content-Transfer-Encoding: quoted-printable",
            "",
            "Sch=F6ne Gr=FC=DFe",
            "aus K=F6ln=",
            "!");

        /// <summary>
        /// A preamble line sits before the first boundary. The final empty element makes the mail
        /// end with CRLF after the closing boundary.
        /// </summary>
        public static readonly string MixedWithAttachment = Lines(
            "From: anna@example.com",
            "Subject: =?utf-8?B?UmVwb3J0IOKCrA==?=",
            "MIME-Version: 1.0",
            "Content-Type: multipart/mixed; boundary=\"outer-boundary\"",
            "",
            "This is a multi-part message in MIME format.",
            "--outer-boundary",
            "Content-Type: text/plain; charset=utf-8",
            "Content-Transfer-Encoding: base64",
            "",
            "UHJlaXM6IDUg4oKsLCBTdHJhw59l",
            "--outer-boundary",
            "Content-Type: application/pdf; name=\"report.pdf\"",
            "Content-Disposition: attachment; filename=\"report.pdf\"",
            "Content-Transfer-Encoding: base64",
            "",
            "JVBERi0xLjQKAAECA/8=",
            "--outer-boundary--",
            "");

        /// <summary>
        /// The inner message has no MIME-Version and a raw 8bit body, so the whole mail counts as 8
        /// bit.
        /// </summary>
        public static readonly string NestedMessage = Lines(
            "From: anna@example.com",
            "Subject: Fwd: hello",
            "MIME-Version: 1.0",
            "Content-Type: multipart/mixed; boundary=b1",
            "",
            "--b1",
            "Content-Type: text/plain; charset=us-ascii",
            "",
            "See below.",
            "--b1",
            "Content-Type: message/rfc822",
            "",
            "From: carl@example.org",
            "Subject: hello",
            "Content-Type: text/plain; charset=utf-8",
            "Content-Transfer-Encoding: 8bit",
            "",
            "Grüße von Carl",
            "--b1--",
            "");

        /// <summary>
        /// The epilogue lines after the closing boundary must survive the byte-for-byte round trip.
        /// </summary>
        public static readonly string Signed = Lines(
            "From: anna@example.com",
            "Subject: signed",
            "MIME-Version: 1.0",
            "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=sha-256; boundary=\"sig\"",
            "",
            "--sig",
            "Content-Type: text/plain; charset=us-ascii",
            "Content-Transfer-Encoding: 7bit",
            "",
            "Signed text",
            "--sig",
            "Content-Type: application/pkcs7-signature; name=smime.p7s",
            "Content-Transfer-Encoding: base64",
            "Content-Disposition: attachment; filename=smime.p7s",
            "",
            "MIAGCSqGSIb3DQEHAqCAMIACAQExDzANBglghkgBZQMEAgEFADCABgkqhkiG9w0BBwEAAA==",
            "--sig--",
            "epilogue line 1",
            "epilogue line 2",
            "");

        /// <summary>
        /// Static fields are initialised in textual order. This field must come before
        /// `WithTnefAttachment`, which reads it, or that fixture would be built from null.
        /// </summary>
        public static readonly byte[] TnefAttachmentContent = Encoding.ASCII.GetBytes("Hello from TNEF");

        public static readonly string WithTnefAttachment = Lines(
            "From: anna@example.com",
            "Subject: winmail",
            "MIME-Version: 1.0",
            "Content-Type: multipart/mixed; boundary=t",
            "",
            "--t",
            "Content-Type: text/plain",
            "",
            "body",
            "--t",
            "Content-Type: application/ms-tnef; name=\"winmail.dat\"",
            "Content-Disposition: attachment; filename=\"winmail.dat\"",
            "Content-Transfer-Encoding: base64",
            "",
            Convert.ToBase64String(TnefFile.Create("hello.txt", TnefAttachmentContent), Base64FormattingOptions.InsertLineBreaks),
            "--t--",
            "");

        /// <summary>A mail with 8 bit content: an 8bit text part and a binary attachment.</summary>
        public static readonly string EightBit = Lines(
            "From: anna@example.com",
            "Subject: 8 bit",
            "MIME-Version: 1.0",
            "Content-Type: multipart/mixed; boundary=\"b8\"",
            "",
            "--b8",
            "Content-Type: text/plain; charset=utf-8",
            "Content-Transfer-Encoding: 8bit",
            "",
            "Grüße, 5 € = 5 EUR",
            "zweite Zeile",
            "--b8",
            "Content-Type: application/octet-stream; name=\"data.bin\"",
            "Content-Disposition: attachment; filename=\"data.bin\"",
            "Content-Transfer-Encoding: binary",
            "",
            "bin\u00e4r",
            "--b8--",
            "");

        /// <summary>
        /// No CRLF is added after the last element. A fixture ends with CRLF only when its final
        /// element is "".
        /// </summary>
        public static string Lines(params string[] lines) => string.Join("\r\n", lines);

        public static Mail Parse(string mail) => Parse(Encoding.UTF8.GetBytes(mail));

        public static Mail Parse(byte[] mail) => new Mail(new MemoryStream(mail));

        /// <summary>
        /// Blocks on `SerializeAsync` so the synchronous tests can call it. The returned array
        /// holds every byte written.
        /// </summary>
        public static byte[] Serialize(MimePart mail)
        {
            var output = new MemoryStream();
            mail.SerializeAsync(output).GetAwaiter().GetResult();
            return output.ToArray();
        }

        /// <summary>
        /// Casts to `TextMimePart`, so any other part type throws. The reader gives text already
        /// decoded from its transfer encoding and charset.
        /// </summary>
        public static string ReadText(MimePart part)
        {
            using (var reader = ((TextMimePart)part).GetContentReader())
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Casts to `BinaryMimePart` and copies its content stream into memory, so the caller gets
        /// the whole content as one array.
        /// </summary>
        public static byte[] ReadBytes(MimePart part)
        {
            using (var content = ((BinaryMimePart)part).GetContentStream())
            {
                var buffer = new MemoryStream();
                content.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
