namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Handling when multiple headers with the same name are present in mail.
	/// </summary>
	public enum MultipleHeaderHandling
	{
		/// <summary>
		/// Do not process.
		/// </summary>
		None,

		/// <summary>
		/// Take the first and only the first header value.
		/// </summary>
		TakeFirst,

		/// <summary>
		/// Take the last and only the last header value.
		/// </summary>
		TakeLast,

		/// <summary>
		/// Merge all occurrences of the header.
		/// </summary>
		Merge
	}
}
