using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.Text
{
	/// <summary>
	/// The properties of a mail that a template sets while it renders the body: subject, author and
	/// the images the HTML body references by content id.
	/// </summary>
	public sealed class MailProperties
	{
		/// <summary>
		/// File name to Content-ID header value, in the order the images were added. File names
		/// are compared case-insensitively, so each file is attached once.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> _ContentIdMappings = new List<KeyValuePair<string, string>>();

		public string Subject { get; set; }

		public EmailAddressWithDisplayName Author { get; set; }

		/// <summary>
		/// Registers an image file for the HTML body and returns the "cid:" URL to reference it
		/// with, e.g. <c>&lt;img src="@MailProperties.AddImage("logo.png")" /&gt;</c>. Adding the
		/// same file again returns the URL of the first registration.
		/// </summary>
		/// <param name="fileName">The file name of the image; it is resolved to a path when the mail is built.</param>
		public string AddImage([NotNull] string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException(nameof(fileName));
			}

			var existing = _ContentIdMappings.FirstOrDefault(pair => string.Equals(pair.Key, fileName, StringComparison.OrdinalIgnoreCase));
			string contentId = existing.Key != null
				? existing.Value
				: AddMapping(fileName);

			return "cid:" + contentId.Trim('<', '>');
		}

		/// <summary>
		/// Returns the registered images as pairs of file name and Content-ID header value (the
		/// id in angle brackets).
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetContentIdMappings()
		{
			return _ContentIdMappings.ToArray();
		}

		private string AddMapping(string fileName)
		{
			string contentId = string.Format(CultureInfo.InvariantCulture, "<image{0:D3}.{1:N}@evdador>", _ContentIdMappings.Count + 1, Guid.NewGuid());
			_ContentIdMappings.Add(new KeyValuePair<string, string>(fileName, contentId));
			return contentId;
		}
	}
}
