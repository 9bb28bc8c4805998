/*
 * Renders templates into mail content: an ITemplate becomes either a MailBuilder or a MimePart,
 * and a MailTemplate is rendered with replacements under the culture of its language tag. HTML
 * output also carries inline images. Each content-id mapping of the template gives a file name,
 * which pathResolver turns into a full path. The file's MIME type is detected from its bytes, its
 * data is copied into a memory stream, and a content-id header is added so the HTML can refer to
 * it. Text output gets no images, and any other content type throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.IO;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Extension methods for <see cref="ITemplate" />.<br />Allows using templates with <see cref="MailBuilder" />.
    /// </summary>
    public static class TemplateExtension
    {
        /// <summary>
        /// Converts an ITemplate instance to a <see cref="MailBuilder" />.<br />Sets the HTML body, the Subject, the Sender
        /// (if available) and adds inline images.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="pathResolver">A function resolving file names to complete paths.</param>
        /// <exception cref="NotSupportedException">
        /// Thrown when the template's content type is not supported.
        /// </exception>
        public static MailBuilder CreateMailBuilder([NotNull] this ITemplate template, Func<string, string> pathResolver)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            // The builder is filled inside the writer's using block, because the rendered body
            // exists only in the writer until ToString is called.
            var mailBuilder = new MailBuilder();
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Execute has to run before writer.ToString is read below; otherwise the body
                // would be empty.
                template.Execute(writer, true);

                mailBuilder.Subject = template.MailProperties.Subject;
                mailBuilder.Author = template.MailProperties.Author;

                switch (template.ContentType)
                {
                    case TemplateContentType.HTML:
                        mailBuilder.HtmlBody = writer.ToString();

                        // Each mapping pairs a file name (the key) with the content id (the value)
                        // that the HTML uses to reference the image.
                        var contentIdMappings = template.MailProperties.GetContentIdMappings();

                        // pathResolver turns each key into a full path before the file is read, so
                        // it has to handle every file name the template maps.
                        mailBuilder.HtmlBodyImages.AddRange(
                            contentIdMappings.Select(pair => ConvertToAttachment(pathResolver.Invoke(pair.Key), pair.Value)), false);

                        break;

                    case TemplateContentType.Text:
                        mailBuilder.TextBody = writer.ToString();
                        break;

                    default:
                        throw new NotSupportedException($"The content type {template.ContentType} is not supported.");
                }
            }

            return mailBuilder;
        }

        /// <summary>
        /// Converts an <see cref="ITemplate" /> instance into a MIME structure suitable
        /// for appending to an <see cref="Brarebex.EvdaDor.Net.Smtp.Mail" />.
        /// </summary>
        /// <param name="template">The <see cref="ITemplate" /> instance to convert.</param>
        /// <param name="pathResolver">A function resolving file names to complete paths.</param>
        /// <returns>The converted template.</returns>
        public static MimePart CreateMimePart([NotNull] this ITemplate template, Func<string, string> pathResolver)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // This renders the template into the writer once, and both content-type branches
                // take their text from that single rendering.
                template.Execute(writer, true);

                switch (template.ContentType)
                {
                    case TemplateContentType.HTML:
                        var htmlPart = TextMimePart.CreateFromString(writer.ToString(), Encoding.UTF8, TextType.Html);

                        // This sequence is built with Select and is therefore lazy. Image files
                        // are opened only when it is enumerated, so a missing file raises its
                        // error at that point, not here.
                        var imageParts = template.GetMimePartsForImages(pathResolver);

                        // The HTML part is placed first and the images follow. A multipart/related
                        // body treats its first part as the root by default, and the images are
                        // reached through their content ids.
                        return MultipartMimePart.Create(htmlPart.AsEnumerable().Concat(imageParts), "multipart/related");

                    case TemplateContentType.Text:
                        return TextMimePart.CreateFromString(writer.ToString(), Encoding.UTF8, TextType.PlainText);

                    default:
                        throw new NotSupportedException($"The content type {template.ContentType} is not supported.");
                }
            }
        }

        /// <summary>
        /// Returns all images of a template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="pathResolver">A function resolving file names to complete paths.</param>
        public static IEnumerable<MimePart> GetMimePartsForImages(this ITemplate template, Func<string, string> pathResolver)
        {
            // Each mapping becomes one image part. A template with no mappings yields an empty
            // sequence, and the HTML part then stands alone in the multipart.
            return template.MailProperties
                .GetContentIdMappings()
                .Select(pair => ConvertToMimePart(pathResolver.Invoke(pair.Key), pair.Value));
        }

        private static Attachment ConvertToAttachment(string path, string contentId)
        {
            using (var fileReader = File.OpenRead(path))
            {
                // Detection reads from the file stream, which moves its position forward.
                string mimeType = MimeDetection.DetectMimeType(fileReader);

                // Without this rewind, the copy below would miss the bytes already consumed by
                // detection.
                fileReader.Seek(0, SeekOrigin.Begin);

                string fileName = Path.GetFileName(path);

                var imageData = new ClonableHybridMemoryStream();
                fileReader.CopyToEx(imageData);
                // The copy leaves the memory stream positioned at its end. Rewinding it lets
                // whoever reads the attachment start from the first byte.
                imageData.Seek(0, SeekOrigin.Begin);

                // The attachment is named after the file name only, without its directory. Its
                // content-id header must match the reference in the HTML body.
                var attachment = new BinaryAttachment(fileName, imageData, mimeType, false)
                                 {
                                     Headers =
                                     {
                                         {
                                             new SimpleSmtpHeader(WellKnownHeaders.ContentId.Name, contentId, SmtpHeaderMergeOption.Append, LineBreakHandling.Soft), DuplicateHeaderOption.Merge
                                         }
                                     }
                                 };

                return attachment;
            }
        }

        /// <summary>
        /// This follows the same read, detect, rewind and copy steps as ConvertToAttachment. The
        /// difference is that it builds a base64-encoded MIME part for the multipart/related
        /// structure instead of a builder attachment.
        /// </summary>
        private static MimePart ConvertToMimePart(string path, string contentId)
        {
            using (var fileReader = File.OpenRead(path))
            {
                string mimeType = MimeDetection.DetectMimeType(fileReader);

                fileReader.Seek(0, SeekOrigin.Begin);

                string fileName = Path.GetFileName(path);

                var imageData = new ClonableHybridMemoryStream();
                fileReader.CopyToEx(imageData);
                imageData.Seek(0, SeekOrigin.Begin);

                var imagePart = BinaryMimePart.CreateDirect(imageData, TransferEncoding.Base64, mimeType, null, true);

                imagePart.Headers.Add(new SimpleSmtpHeader(WellKnownHeaders.ContentId.Name, contentId, SmtpHeaderMergeOption.Append, LineBreakHandling.Soft), DuplicateHeaderOption.Merge);

                return imagePart;
            }
        }

        /// <summary>
        /// Converts a <see cref="MailTemplate" /> instance into a <see cref="MailBuilder" />.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="replacements">The replacements.</param>
        /// <param name="pathResolver">A function resolving file names to complete paths.</param>
        /// <exception cref="System.NotSupportedException">Thrown when the template's content type is not supported.</exception>
        public static MailBuilder CreateMailBuilder([NotNull] this MailTemplate template, [NotNull] ReplacementCollection replacements, Func<string, string> pathResolver)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            if (replacements == null)
            {
                throw new ArgumentNullException(nameof(replacements));
            }

            // The culture falls back to the current thread's culture when the template has no
            // language tag.
            var culture = Thread.CurrentThread.CurrentCulture;

            if (template.IetfLanguageTag.IsNotNullOrEmpty())
            {
                // A tag such as "de-DE" selects the German culture for rendering. The framework
                // throws for a tag it does not recognise.
                culture = CultureInfo.GetCultureInfoByIetfLanguageTag(template.IetfLanguageTag);
            }

            // Switch language temporarily for further rendering.
            using (new LanguageScope(culture))
            {
                // The subject is rendered inside the language scope, so culture-sensitive
                // replacements use the template's culture rather than the thread's.
                var builder = new MailBuilder
                              {
                                  Subject = TemplateManager.ProcessTemplate(template.SubjectTemplate, replacements)
                              };

                // A template with no content type is treated as plain text.
                switch (template.ContentType ?? TemplateContentType.Text)
                {
                    case TemplateContentType.HTML:
                        // CreateHtmlBody calls back for each image reference it needs. Each one is
                        // added to HtmlBodyImages while the body is being built, which keeps the
                        // images in step with the HTML that refers to them.
                        builder.HtmlBody = template.CreateHtmlBody(replacements, image => builder.HtmlBodyImages.Add(ConvertImageReference(image)), pathResolver);
                        break;

                    case TemplateContentType.Text:
                        builder.TextBody = template.CreateTextBody(replacements);
                        break;

                    default:
                        throw new NotSupportedException($"The content type {template.ContentType} is not supported.");
                }

                return builder;
            }
        }

        /// <summary>
        /// This builds an inline image attachment from the reference's name, content and MIME type.
        /// The reference's content id goes into the header so it can be matched from the HTML.
        /// </summary>
        private static BinaryAttachment ConvertImageReference(ImageReference imageReference)
        {
            return new BinaryAttachment(imageReference.Name, imageReference.GetContent(), imageReference.Mimetype)
                   {
                       Headers =
                       {
                           {
                               new SimpleSmtpHeader(WellKnownHeaders.ContentId.Name, imageReference.ContentId, SmtpHeaderMergeOption.Append, LineBreakHandling.Soft), DuplicateHeaderOption.Merge
                           }
                       }
                   };
        }
    }
}
