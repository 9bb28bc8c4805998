namespace Brarebex.Text
{
	/// <summary>
	/// The kind of content a template renders.
	/// </summary>
	public enum TemplateContentType
	{
		/// <summary>
		/// The template does not set a content type; a layout with this value keeps the content
		/// type of the template it wraps.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Plain text.
		/// </summary>
		Text = 1,

		/// <summary>
		/// HTML markup.
		/// </summary>
		HTML = 2
	}
}
