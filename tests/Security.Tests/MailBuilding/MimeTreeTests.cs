/*
 * Parses one fixed mail whose tree nests a multipart/alternative, a PDF attachment and a forwarded
 * message inside a multipart/mixed root, then checks that tree in three ways. First it walks the
 * tree and checks each part against its parent. Then it removes and replaces parts and checks that
 * the edits survive `MailBuilderTests.RoundTripAsync`. Finally it swaps the whole content and
 * checks that the top-level headers are kept. Each test calls `Parse` for its own instance, so
 * edits never leak between tests.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Net.Smtp;
using Xunit;

namespace Security.Tests.MailBuilding
{
    public class MimeTreeTests
    {
        /// <summary>
        /// The text is pure ASCII, so `Parse` can encode it with `Encoding.ASCII`. The umlaut
        /// exists only as quoted-printable escapes in the plain part. The forwarded message carries
        /// only a Subject and a Content-Type header.
        /// </summary>
        private const string Message =
            "From: alice@example.com\r\n" +
            "To: bob@example.org\r\n" +
            "Subject: Tree\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"outer\"\r\n" +
            "\r\n" +
            "--outer\r\n" +
            "Content-Type: multipart/alternative; boundary=\"inner\"\r\n" +
            "\r\n" +
            "--inner\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "Content-Transfer-Encoding: quoted-printable\r\n" +
            "\r\n" +
            "Hello J=C3=BCrgen\r\n" +
            "--inner\r\n" +
            "Content-Type: text/html; charset=utf-8\r\n" +
            "\r\n" +
            "<p>Hello</p>\r\n" +
            "--inner--\r\n" +
            "\r\n" +
            "--outer\r\n" +
            "Content-Type: application/pdf; name=\"a.pdf\"\r\n" +
            "Content-Disposition: attachment; filename=\"a.pdf\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "JVBERi0xLjQK\r\n" +
            "--outer\r\n" +
            "Content-Type: message/rfc822\r\n" +
            "Content-Disposition: attachment; filename=\"fwd.eml\"\r\n" +
            "\r\n" +
            "Subject: Forwarded\r\n" +
            "Content-Type: text/plain\r\n" +
            "\r\n" +
            "inner text\r\n" +
            "--outer--\r\n";

        private static Mail Parse() => new Mail(new MemoryStream(Encoding.ASCII.GetBytes(Message)));

        /// <summary>
        /// Casts to `TextMimePart`, so calling it on any other part type throws
        /// `InvalidCastException`.
        /// </summary>
        private static string Text(MimePart part) => ((TextMimePart)part).GetContentReader().ReadToEnd();

        [Fact]
        public void Walk_FindsEveryPartWithItsParent()
        {
            Mail mail = Parse();

            // Each item pairs a part with its parent. For the root content, the parent is the
            // `Mail` itself.
            var all = mail.GetAllMimePartsWithParents().ToList();

            // Maps the `Mail` to "mail" and every other part to its media type. The expected list
            // then shows a depth-first walk in document order that also descends into the
            // message/rfc822 part.
            string Describe(MimePart p) => p is Mail ? "mail" : p.Headers.ContentType.MediaType;
            Assert.Equal(new[]
            {
                "mail>multipart/mixed", "multipart/mixed>multipart/alternative", "multipart/alternative>text/plain",
                "multipart/alternative>text/html", "multipart/mixed>application/pdf", "multipart/mixed>message/rfc822",
                "message/rfc822>text/plain",
            }, all.Select(p => Describe(p.Parent) + ">" + Describe(p.Child)));

            // The PDF name comes from its headers. For the nested message, the test expects a name
            // built from its Subject plus ".eml", not the "fwd.eml" in its disposition.
            Assert.Equal(new[] { "a.pdf", "Forwarded.eml" }, mail.GetAllMimeParts().Where(p => p.IsAttachment).Select(p => p.Filename));
            // The quoted-printable bytes decode through the part's utf-8 charset into a single
            // "ü".
            Assert.Equal("Hello Jürgen", Text(mail.GetBodyMimePartOrNull(TextType.PlainText).Child));
            Assert.Equal("<p>Hello</p>", mail.HtmlBody.ReadToEnd());
        }

        [Fact]
        public async Task RemoveAndReplaceParts_AreSerialised()
        {
            Mail mail = Parse();
            // `Single` throws unless exactly one part has this filename. That guards the setup
            // before anything is removed.
            MimePart pdf = mail.GetAllMimeParts().Single(p => p.Filename == "a.pdf");

            mail.RemoveMimeparts(new[] { pdf });
            // `GetBodyMimePartOrNull` returns a parent/child pair. `ReplaceChild` puts the new
            // UTF-8 HTML part in place of the old one under the same multipart/alternative.
            mail.GetBodyMimePartOrNull(TextType.Html).ReplaceChild(TextMimePart.CreateFromString("<p>Grüße</p>", Encoding.UTF8, TextType.Html));
            // Only the forwarded message's text/plain has a `NestedMessageMimePart` as parent, so
            // `Single` finds exactly that pair.
            mail.GetAllMimePartsWithParents().Single(p => p.Parent is NestedMessageMimePart)
                .ReplaceChild(TextMimePart.CreateFromString("replaced inner", Encoding.UTF8, TextType.PlainText));

            // The assertions below read the mail that `RoundTripAsync` returns, not the edited
            // object.
            Mail parsed = await MailBuilderTests.RoundTripAsync(mail);

            var root = Assert.IsType<MultipartMimePart>(parsed.Content);
            // Two children remain: the PDF is gone, and the alternative and the forwarded message
            // keep their order.
            Assert.Equal(new[] { "multipart/alternative", "message/rfc822" }, root.Select(p => p.Headers.ContentType.MediaType));
            Assert.Equal("Tree", parsed.Subject);
            // The untouched plain part must still decode exactly as it did before the edits.
            Assert.Equal("Hello Jürgen", parsed.TextBody.ReadToEnd());
            Assert.Equal("<p>Grüße</p>", parsed.HtmlBody.ReadToEnd());
            var nested = Assert.IsType<NestedMessageMimePart>(root[1]);
            Assert.Equal("Forwarded", nested.Mail.Subject);
            Assert.Equal("replaced inner", nested.Mail.TextBody.ReadToEnd());
        }

        [Fact]
        public async Task ReplacingTheWholeContent_KeepsTheMessageHeaders()
        {
            Mail mail = Parse();
            var parts = new MimePart[]
            {
                TextMimePart.CreateFromString("first", Encoding.UTF8, TextType.PlainText),
                TextMimePart.CreateFromString("second", Encoding.UTF8, TextType.PlainText),
            };

            // Takes the current root content as the part to replace, so everything below the
            // message headers is swapped for two plain parts.
            mail.ReplaceContent(mail.Content, MultipartMimePart.Create(parts, "multipart/mixed"));

            Mail parsed = await MailBuilderTests.RoundTripAsync(mail);
            var root = Assert.IsType<MultipartMimePart>(parsed.Content);
            Assert.Equal(new[] { "first", "second" }, root.Select(Text));
            Assert.Equal("Tree", parsed.Subject);
            Assert.Equal("bob@example.org", parsed.ToRecipients.Single().MailAddress.Address);
            // `GetAllOrDefault` returns every value, so this also checks that MIME-Version was not
            // written twice.
            Assert.Equal(new[] { "1.0" }, parsed.Headers.GetAllOrDefault("MIME-Version"));
        }
    }
}
