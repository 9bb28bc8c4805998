namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines what type a header is.
	/// </summary>
	public enum HeaderType
	{
		/// <summary>
		/// Unable to determine type.
		/// </summary>
		None,

		/// <summary>
		/// The value of the header is unstructured text defined in RFC 2822.
		/// </summary>
		Unstructured,

		/// <summary>
		/// The header has a specialized format that is not understood, or otherwise specially handled.
		/// </summary>
		Structured
	}
}
