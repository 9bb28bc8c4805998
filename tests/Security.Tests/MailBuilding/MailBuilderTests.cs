/*
 * Builds mails with MailBuilder and MailTemplate, serializes them, parses them back, and checks
 * which MIME structure, headers and content survive. Every test goes through RoundTripAsync, so
 * each assert is made on the parsed mail rather than on the builder's own objects. The cases cover
 * a mixed mail with alternative bodies and an attachment, single-body mails, and the outer content
 * type when attachments exist. They also cover an HTML template with an embedded image and
 * placeholders filled in a template's language.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.Net;
using Brarebex.Text;
using Xunit;

namespace Security.Tests.MailBuilding
{
    public class MailBuilderTests
    {
        /// <summary>
        /// The serialized bytes are copied into a new stream, so the parser starts at position zero
        /// on a stream of its own.
        /// </summary>
        internal static async Task<Mail> RoundTripAsync(Mail mail)
        {
            var stream = new MemoryStream();
            await mail.SerializeAsync(stream);
            stream.Position = 0;
            return new Mail(new MemoryStream(stream.ToArray()));
        }

        /// <summary>
        /// The passed stream is disposed after it is copied, so callers hand it over and must not
        /// use it again.
        /// </summary>
        internal static byte[] ReadAll(Stream stream)
        {
            using (stream)
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        [Fact]
        public async Task TextHtmlAndAttachment_SurviveSerialisation()
        {
            // Holds 3000 bytes of i * 7 cut to a byte, so the values wrap: i = 37 gives 259,
            // stored as 3. Since 7 and 256 share no factor, every byte value from 0 to 255 occurs.
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            // Twenty copies of a 17-character piece make a 340-character line with non-ASCII
            // letters. That is longer than the 78 characters RFC 5322 recommends, yet the line
            // must come back unchanged.
            string longLine = string.Concat(Enumerable.Repeat("Größe 0123456789 ", 20));
            var builder = new MailBuilder
            {
                Subject = "Quarterly report",
                Author = new EmailAddressWithDisplayName(new EmailAddress("alice@example.com"), "Alice"),
                TextBody = "Grüße,\r\n" + longLine + "\r\nsee the attachment.",
                HtmlBody = "<p>Grüße, see the <b>attachment</b>.</p>",
            };
            builder.ToRecipients.Add(new EmailAddress("bob@example.org"));
            builder.Attachments.Add(new BinaryAttachment("report.bin", new MemoryStream(data), "application/octet-stream", false));

            Mail parsed = await RoundTripAsync(await builder.ToMailAsync());

            // With two bodies and an attachment, the root is multipart/mixed. Its first part is
            // multipart/alternative holding the text and then the HTML, and its second part is the
            // attachment.
            Assert.True(parsed.Content.Headers.ContentType.IsOfMediaType("multipart/mixed"));
            var root = Assert.IsType<MultipartMimePart>(parsed.Content);
            Assert.Equal(2, root.Count);
            var alternative = Assert.IsType<MultipartMimePart>(root[0]);
            Assert.True(alternative.Headers.ContentType.IsOfMediaType("multipart/alternative"));
            Assert.Equal(new[] { "text/plain", "text/html" }, alternative.Select(p => p.Headers.ContentType.MediaType));

            Assert.Equal("Quarterly report", parsed.Subject);
            Assert.Equal("alice@example.com", parsed.Author.MailAddress.Address);
            Assert.Equal("bob@example.org", parsed.ToRecipients.Single().MailAddress.Address);
            // The text body must match exactly, including its CRLF line breaks and umlauts.
            Assert.Equal("Grüße,\r\n" + longLine + "\r\nsee the attachment.", parsed.TextBody.ReadToEnd());
            Assert.Equal("<p>Grüße, see the <b>attachment</b>.</p>", parsed.HtmlBody.ReadToEnd());

            var attachment = Assert.IsType<BinaryMimePart>(root[1]);
            Assert.True(attachment.IsAttachment);
            Assert.Equal("report.bin", attachment.Filename);
            Assert.Equal(data, ReadAll(attachment.GetContentStream()));
        }

        /// <summary>
        /// The cases are text only, HTML only, and neither; with neither body the mail is an empty
        /// text/plain part.
        /// </summary>
        [Theory]
        [InlineData(true, false, "text/plain")]
        [InlineData(false, true, "text/html")]
        [InlineData(false, false, "text/plain")]
        public async Task SingleBody_BecomesTheMessageItself(bool text, bool html, string mediaType)
        {
            var builder = new MailBuilder { Subject = "One part" };
            if (text) builder.TextBody = "plain body";
            if (html) builder.HtmlBody = "<i>html body</i>";

            Mail parsed = await RoundTripAsync(await builder.ToMailAsync());

            var body = Assert.IsType<TextMimePart>(parsed.Content);
            Assert.Equal(mediaType, body.Headers.ContentType.MediaType);
            Assert.Equal("One part", parsed.Subject);
            // The expected body is the plain text when text is true, otherwise the HTML when html
            // is true, otherwise the empty string.
            Assert.Equal(text ? "plain body" : html ? "<i>html body</i>" : "", body.GetContentReader().ReadToEnd());
        }

        /// <summary>
        /// A requested multipart type is kept. A non-multipart type is replaced by multipart/mixed
        /// once an attachment exists, so the text and the attachment can stand side by side.
        /// </summary>
        [Theory]
        [InlineData("multipart/related", "multipart/related")]
        [InlineData("text/plain", "multipart/mixed")]
        public async Task OuterContentType_IsAlwaysMultipart(string requested, string expected)
        {
            var builder = new MailBuilder { TextBody = "body", ContentType = new ContentTypeSmtpHeader(requested) };
            builder.Attachments.Add(new BinaryAttachment("a.bin", new MemoryStream(new byte[] { 1, 2, 3 }), "application/octet-stream", false));

            Mail parsed = await RoundTripAsync(await builder.ToMailAsync());

            var root = Assert.IsType<MultipartMimePart>(parsed.Content);
            Assert.Equal(expected, root.Headers.ContentType.MediaType);
            Assert.Equal(new[] { "text/plain", "application/octet-stream" }, root.Select(p => p.Headers.ContentType.MediaType));
        }

        [Fact]
        public async Task HtmlTemplateWithImage_BuildsRelatedMail()
        {
            // These bytes are written as logo.png and must come back unchanged from the image
            // part.
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0, 0x1F, 0x15, 0xC4, 0x89 };
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            try
            {
                File.WriteAllBytes(Path.Combine(directory, "logo.png"), png);
                var template = new MailTemplate
                {
                    SubjectTemplate = "Hello {Name}",
                    ContentType = TemplateContentType.HTML,
                    BodyTemplate = "<p>Dear {Name}, {Unknown}</p><img src=\"logo.png\">",
                };
                // The replacement is keyed "name" yet fills {Name}, so placeholder names match
                // regardless of case. {Unknown} has no replacement and stays as it is written.
                var replacements = new ReplacementCollection { new Replacement("name", "Tom & Jerry", false) };

                // The resolver maps the image file name found in the template to the temporary
                // directory.
                MailBuilder builder = template.CreateMailBuilder(replacements, file => Path.Combine(directory, file));
                Mail parsed = await RoundTripAsync(await builder.ToMailAsync());

                Assert.Equal("Hello Tom & Jerry", parsed.Subject);
                var related = Assert.IsType<MultipartMimePart>(parsed.Content);
                Assert.True(related.Headers.ContentType.IsOfMediaType("multipart/related"));
                string html = parsed.HtmlBody.ReadToEnd();
                // The value is HTML-escaped in the body, where & becomes &amp;, but not in the
                // subject. The image source is rewritten into a cid: reference.
                Assert.StartsWith("<p>Dear Tom &amp; Jerry, {Unknown}</p><img src=\"cid:", html);

                var image = Assert.IsType<BinaryMimePart>(related[1]);
                // The Content-ID header is wrapped in angle brackets. Without them it must equal
                // the id that follows cid: in the HTML.
                string contentId = image.Headers.GetValueOrDefault("Content-ID");
                Assert.Contains("cid:" + contentId.Trim('<', '>') + "\"", html);
                Assert.Equal("image/png", image.Headers.ContentType.MediaType);
                Assert.Equal(png, ReadAll(image.GetContentStream()));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public async Task TextTemplate_FillsPlaceholdersInTheTemplateLanguage()
        {
            // The de-DE tag sets the culture in which the replacement values are formatted.
            var template = new MailTemplate
            {
                IetfLanguageTag = "de-DE",
                SubjectTemplate = "Rechnung {Number}",
                BodyTemplate = "Hallo {Name},\r\nder Betrag ist {Amount} EUR.",
            };
            var replacements = new ReplacementCollection
            {
                new Replacement("Name", "Jürgen", false), new Replacement("Number", 42, false), new Replacement("Amount", 12.5m, false),
            };

            Mail parsed = await RoundTripAsync(await template.CreateMailBuilder(replacements, f => f).ToMailAsync());

            Assert.Equal("Rechnung 42", parsed.Subject);
            // The amount 12.5m is written with the German decimal comma as 12,5, while the integer
            // 42 looks the same in any culture.
            Assert.Equal("Hallo Jürgen,\r\nder Betrag ist 12,5 EUR.", parsed.TextBody.ReadToEnd());
        }
    }
}
