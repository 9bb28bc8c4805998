/*
 * An attachment built from an in-memory string. ConvertToMimePart builds a text MIME part in the
 * given encoding and text type, and copies the attachment's headers over it, replacing content
 * type and disposition. A set filename then gets a new disposition and is added as the content
 * type's name. The result is returned as an already completed task.
 */
using System.Text;
using System.Threading.Tasks;
using Brarebex;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public sealed class TextAttachment : Attachment
	{
		public TextAttachment(string content, TextType textType, Encoding encoding, string filename = null)
		{
			Content = content;
			TextType = textType;
			Encoding = encoding;
			Filename = filename;
		}


		public string Content { get; }

		public Encoding Encoding { get; }

		public string Filename { get; }

		public TextType TextType { get; }

		protected internal override Task<MimePart> ConvertToMimePart()
		{
			var mimePart = TextMimePart.CreateFromString(Content, Encoding, TextType);
			mimePart.Headers.Import(Headers, ContentTypeAndDispositionImportBehavior.ReplaceExisting);

			if (Filename.IsNotNullOrEmpty())
			{
				mimePart.Headers.ContentDisposition = new ContentDispositionSmtpHeader(Filename, false);
				mimePart.Headers.ContentType = mimePart.Headers.ContentType.ChangeContentName(Filename);
			}

			return Task.FromResult<MimePart>(mimePart);
		}
	}
}
