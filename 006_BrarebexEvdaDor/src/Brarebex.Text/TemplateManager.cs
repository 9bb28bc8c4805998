using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

using JetBrains.Annotations;

namespace Brarebex.Text
{
	/// <summary>
	/// Loads templates and replaces their placeholders. A placeholder is a name in braces, e.g.
	/// <c>{RecipientName}</c>; the name consists of letters, digits, '_', '-' and '.', so braces
	/// with other content (CSS rules, JSON) are left alone.
	/// </summary>
	public static class TemplateManager
	{
		private static readonly Regex PlaceholderPattern = new Regex(@"\{(?<name>[A-Za-z0-9_.\-]+)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Replaces the placeholders of <paramref name="template" /> with the text of the matching
		/// replacements.
		/// </summary>
		/// <param name="template">The template text; null gives null.</param>
		/// <param name="replacements">The replacements.</param>
		/// <param name="removeUnknownPlaceholders">
		/// If set to <c>true</c>, placeholders without a replacement are removed; otherwise they are
		/// kept as they are.
		/// </param>
		public static string ProcessTemplate([CanBeNull] string template, [NotNull] ReplacementCollection replacements, bool removeUnknownPlaceholders = false)
		{
			return Process(template, replacements, removeUnknownPlaceholders, replacement => replacement.GetText());
		}

		/// <summary>
		/// Replaces the placeholders of an HTML template. Values that are not marked as HTML are
		/// HTML encoded; unknown placeholders are kept.
		/// </summary>
		public static string ProcessHtmlTemplate([CanBeNull] string template, [NotNull] ReplacementCollection replacements)
		{
			return Process(template, replacements, false, replacement => replacement.IsHtml ? replacement.GetText() : WebUtility.HtmlEncode(replacement.GetText()));
		}

		/// <summary>
		/// Reads a template that is stored as XML (the XML serialization of <typeparamref name="T" />).
		/// </summary>
		/// <exception cref="FileNotFoundException">The file does not exist.</exception>
		/// <exception cref="InvalidOperationException">The file is not a valid serialization of <typeparamref name="T" />.</exception>
		public static T OpenTemplate<T>([NotNull] string path) where T : new()
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			var serializer = new XmlSerializer(typeof(T));
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

			using (var stream = File.OpenRead(path))
			using (var reader = XmlReader.Create(stream, settings))
			{
				return (T)serializer.Deserialize(reader);
			}
		}

		private static string Process(string template, ReplacementCollection replacements, bool removeUnknownPlaceholders, Func<Replacement, string> format)
		{
			if (replacements == null)
			{
				throw new ArgumentNullException(nameof(replacements));
			}

			if (string.IsNullOrEmpty(template))
			{
				return template;
			}

			return PlaceholderPattern.Replace(template, match =>
			{
				var replacement = replacements.Find(match.Groups["name"].Value);
				if (replacement != null)
				{
					return format(replacement);
				}

				return removeUnknownPlaceholders ? string.Empty : match.Value;
			});
		}
	}
}
