namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines the type of a textual mime part.
	/// </summary>
	public enum TextType
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// The text is simple plain text, the body part is text/plain.
		/// </summary>
		PlainText,

		/// <summary>
		/// The text is html, the body part is text/html.
		/// </summary>
		Html
	}
}
