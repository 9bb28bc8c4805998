using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.Text
{
	/// <summary>
	/// A mail template stored as XML: subject and body with <c>{Name}</c> placeholders, the content
	/// type of the body and the language it is written in. Loaded with
	/// <see cref="TemplateManager.OpenTemplate{T}" />.
	/// </summary>
	[Serializable]
	[XmlRoot("MailTemplate")]
	public class MailTemplate
	{
		/// <summary>
		/// Matches the src attribute of an img element; the value must be quoted.
		/// </summary>
		private static readonly Regex ImageSourcePattern = new Regex(@"(?<prefix><img\b[^>]*?\bsrc\s*=\s*(?<quote>[""']))(?<source>[^""']*)(?<suffix>\k<quote>)",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		/// <summary>
		/// A URI scheme of two or more characters; a single letter before the colon is a drive letter.
		/// </summary>
		private static readonly Regex UriSchemePattern = new Regex(@"^[A-Za-z][A-Za-z0-9+.\-]+:", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Gets or sets the IETF language tag (e.g. "de-DE") of the template; rendering uses its
		/// culture. Empty means the culture of the current thread.
		/// </summary>
		public string IetfLanguageTag { get; set; }

		public string SubjectTemplate { get; set; }

		/// <summary>
		/// Gets or sets the content type of the body; null is treated as plain text.
		/// </summary>
		public TemplateContentType? ContentType { get; set; }

		public string BodyTemplate { get; set; }

		/// <summary>
		/// Renders the body as plain text.
		/// </summary>
		public string CreateTextBody([NotNull] ReplacementCollection replacements)
		{
			return TemplateManager.ProcessTemplate(BodyTemplate, replacements) ?? string.Empty;
		}

		/// <summary>
		/// Renders the body as HTML. Values that are not HTML are encoded. Every image the body
		/// references by a local file name (src without URI scheme) is handed to
		/// <paramref name="imageReferenceHandler" /> once, and its src is replaced with the
		/// "cid:" URL of the image.
		/// </summary>
		/// <param name="replacements">The replacements.</param>
		/// <param name="imageReferenceHandler">Receives each referenced image, to attach it to the mail.</param>
		/// <param name="pathResolver">Resolves the file name of an image to its full path.</param>
		public string CreateHtmlBody([NotNull] ReplacementCollection replacements, [NotNull] Action<ImageReference> imageReferenceHandler, [NotNull] Func<string, string> pathResolver)
		{
			if (replacements == null)
			{
				throw new ArgumentNullException(nameof(replacements));
			}

			if (imageReferenceHandler == null)
			{
				throw new ArgumentNullException(nameof(imageReferenceHandler));
			}

			if (pathResolver == null)
			{
				throw new ArgumentNullException(nameof(pathResolver));
			}

			string html = TemplateManager.ProcessHtmlTemplate(BodyTemplate, replacements) ?? string.Empty;
			var contentIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			return ImageSourcePattern.Replace(html, match =>
			{
				string source = WebUtility.HtmlDecode(match.Groups["source"].Value).Trim();

				if (!IsLocalFile(source))
				{
					return match.Value;
				}

				if (!contentIds.TryGetValue(source, out string contentId))
				{
					contentId = string.Format(CultureInfo.InvariantCulture, "<image{0:D3}.{1:N}@evdador>", contentIds.Count + 1, Guid.NewGuid());
					contentIds.Add(source, contentId);

					imageReferenceHandler(new ImageReference(pathResolver(source), contentId));
				}

				return match.Groups["prefix"].Value + "cid:" + contentId.Trim('<', '>') + match.Groups["suffix"].Value;
			});
		}

		private static bool IsLocalFile(string source)
		{
			return source.Length > 0
				   && !source.StartsWith("//", StringComparison.Ordinal)
				   && !source.StartsWith("#", StringComparison.Ordinal)
				   && !UriSchemePattern.IsMatch(source);
		}
	}
}
