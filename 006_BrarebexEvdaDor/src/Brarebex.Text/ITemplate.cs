using System.IO;

namespace Brarebex.Text
{
	/// <summary>
	/// A template that renders the body of a mail and, while rendering, fills its
	/// <see cref="MailProperties" /> (subject, author, inline images).
	/// </summary>
	public interface ITemplate
	{
		/// <summary>
		/// Gets the mail properties set by the last <see cref="Execute" />.
		/// </summary>
		MailProperties MailProperties { get; }

		/// <summary>
		/// Gets the content type of the rendered body. Rendering may change it, so it is read after
		/// <see cref="Execute" />.
		/// </summary>
		TemplateContentType ContentType { get; }

		/// <summary>
		/// Renders the body into <paramref name="output" />.
		/// </summary>
		/// <param name="output">The writer that receives the rendered body.</param>
		/// <param name="escapeHtml">If set to <c>true</c>, values written into an HTML body are HTML encoded.</param>
		void Execute(TextWriter output, bool escapeHtml = true);
	}
}
