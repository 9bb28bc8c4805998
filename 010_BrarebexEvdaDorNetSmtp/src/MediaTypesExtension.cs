using System;
using System.Linq;
using JetBrains.Annotations;

using Brarebex.EvdaDor.Mime;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Extensions to easily test for media types.
    /// </summary>
    public static class MediaTypesExtension
    {
        /// <summary>
        /// Tests whether an attachment is of a given media type.<br />
        /// Examples: "text/plain", "application/pdf", "image/png"<br />
        /// Subtypes can be specified as well, instead of using application/x-tnef, you could use application/tnef, the function normalizes these to be identical.<br />
        /// Wildcards in place of the primary or subtype are also accepted: "*/plain" finds *any* MimeType with subtype plain.
        /// </summary>
        /// <param name="part">The mimepart whose mime type should be checked.</param>
        /// <param name="expected">The expected mime type.</param>
        /// <returns>True, if the mime type of the mimepart matches.</returns>
        public static bool IsOfMediaType([NotNull] this MimePart part, [NotNull] string expected)
        {
            if (string.IsNullOrEmpty(expected))
            {
                throw new ArgumentNullException(nameof(expected));
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            // A part matches if either its declared or its detected content type matches. If both
            // are missing, the result is false.
            return part.Headers.ContentType?.IsOfMediaType(expected) == true || part.Headers.DetectedContentType?.IsOfMediaType(expected) == true;
        }

        /// <summary>
        /// Tests whether an attachment is of a given media type.<br />
        /// Examples: "text/plain", "application/pdf", "image/png"<br />
        /// Subtypes can be specified as well, instead of using application/x-tnef, you could use application/tnef, the function normalizes these to be identical.<br />
        /// Wildcards in place of the primary or subtype are also accepted: "*/plain" finds *any* MimeType with subtype plain.
        /// </summary>
        /// <param name="part">The mimepart whose mime type should be checked.</param>
        /// <param name="expected">The expected mime type.</param>
        /// <returns>True, if the mime type of the mimepart matches.</returns>
        public static bool IsOfMediaType([NotNull] this InlineAttachment part, [NotNull] string expected)
        {
            if (string.IsNullOrEmpty(expected))
            {
                throw new ArgumentNullException(nameof(expected));
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            return MediaTypes.IsOfMediaType(part.MediaType, expected);
        }

        /// <summary>
        /// Tests whether a given mimepart or some of its descendants is of a given media type.<br />
        /// Examples: "text/plain", "application/pdf", "image/png"<br />
        /// Subtypes can be specified as well, instead of using application/x-tnef, you could use application/tnef, the function normalizes these to be identical.<br />
        /// Wildcards in place of the primary or subtype are also accepted: "*/plain" finds *any* MimeType with subtype plain.
        /// </summary>
        /// <param name="part">The mimepart whose mime type should be checked.</param>
        /// <param name="mediaType">The expected mime type.</param>
        /// <returns>True, if the given mimepart or any of its descendants have a matching mimetype.</returns>
        public static bool ContainsMimepartWithMediaTypeOf([NotNull] this MimePart part, [NotNull] string mediaType)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (string.IsNullOrEmpty(mediaType))
            {
                throw new ArgumentNullException(nameof(mediaType));
            }

            // The part itself is checked first. GetAllMimeParts is walked only if that check
            // fails.
            return part.IsOfMediaType(mediaType) || part.GetAllMimeParts().Any(mimePart => mimePart.IsOfMediaType(mediaType));
        }

        /// <summary>
        /// Used to test whether the media type of a <see cref="ContentTypeSmtpHeader" /> is
        /// <paramref name="expectedMediaType" />.<br />Matching is done on the "sub content type" level.<br />
        /// I.e., ("X-pkcs7-mime") is interpreted as being an instance of identificationParts (@"pkcs7-mime")
        /// whereas the subtype of ("multipart/encrypted") is (@"encrypted").<br />Since "X-tnef" isn't standardized, these
        /// are normalized as well.
        /// </summary>
        public static bool IsEquivalentTo(this ContentTypeSmtpHeader firstContentType, string expectedMediaType)
        {
            if (firstContentType == null)
            {
                throw new ArgumentNullException(nameof(firstContentType));
            }

            if (string.IsNullOrEmpty(expectedMediaType))
            {
                throw new ArgumentNullException(nameof(expectedMediaType));
            }

            // Both sides are normalized, so "application/x-tnef" and "application/tnef" compare
            // equal. Parameters are not compared.
            string firstMediaType = NormalizeMediaType(firstContentType.MediaType);
            string secondMediaType = NormalizeMediaType(expectedMediaType);
            return firstMediaType.Equals(secondMediaType, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsCalendarRequest(this MimePart part)
        {
            bool IsTnefCalendarRequest(MimePart mimePart)
            {
                return mimePart is TnefMimePart tnefPart && tnefPart.IsCalendarRequest;
            }

            // Checks run from cheapest to costliest. Header lookups come first, and the full
            // descendant walk for TNEF parts comes last. Part must not be null.
            return part.Headers.TryGetHeader("X-MS-Exchange-Calendar-Originator-Id", out _) ||
                   part.Headers.TryGetHeader("X-MS-Exchange-Calendar-Series-Instance-Id", out _) ||
                   part.ContainsMimepartWithMediaTypeOf("text/calendar") ||
                   IsTnefCalendarRequest(part) ||
                   part.GetAllMimeParts().Any(IsTnefCalendarRequest);
        }

        private static string NormalizeMediaType(string mediaType)
        {
            // A value with no slash is returned unchanged.
            int subtypeStart = mediaType.IndexOf("/", StringComparison.Ordinal);

            if (subtypeStart == -1)
            {
                return mediaType;
            }

            // Removes "x-" only when at least one character follows it. Example:
            // "application/x-tnef" becomes "application/tnef", but "text/x-" stays as it is. The
            // check is case-insensitive on the x.
            if (mediaType.Length > subtypeStart + 2)
            {
                if (mediaType[subtypeStart + 1] == 'x' || mediaType[subtypeStart + 1] == 'X')
                {
                    if (mediaType[subtypeStart + 2] == '-')
                    {
                        return mediaType.Remove(subtypeStart + 1, 2);
                    }
                }
            }

            return mediaType;
        }
    }
}
