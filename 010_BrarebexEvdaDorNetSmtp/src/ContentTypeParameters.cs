namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Content-Type parameter names that are supported by EvdaDor.
	/// </summary>
	internal static class ContentTypeParameters
	{
		/// <summary>
		/// The boundary is used as part separator for mime messages.
		/// </summary>
		public const string Boundary = "boundary";

		/// <summary>
		/// The name of the file - deprecated.
		/// </summary>
		public const string Name = "name";

		/// <summary>
		/// Names the character set parameter of a Content-Type header.
		/// </summary>
		public const string Charset = "charset";
	}
}
