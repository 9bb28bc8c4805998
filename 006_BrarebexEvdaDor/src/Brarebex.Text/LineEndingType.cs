namespace Brarebex.Text
{
	/// <summary>
	/// The kind of line break that ends the lines of a text.
	/// </summary>
	/// <remarks>
	/// <see cref="Original"/> is the same value as <see cref="Unknown"/> and <see cref="Windows"/>
	/// the same as <see cref="CrLf"/>, so either name can be used.
	/// </remarks>
	public enum LineEndingType
	{
		/// <summary>
		/// The line ending is not known, so the original line endings are kept.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The line ending that was found in the source; the same as <see cref="Unknown"/>.
		/// </summary>
		Original = Unknown,

		/// <summary>
		/// Carriage return followed by line feed.
		/// </summary>
		CrLf = 1,

		/// <summary>
		/// Carriage return followed by line feed; the same as <see cref="CrLf"/>.
		/// </summary>
		Windows = CrLf,

		/// <summary>
		/// A single line feed.
		/// </summary>
		Lf = 2,

		/// <summary>
		/// A single line feed; the same as <see cref="Lf"/>.
		/// </summary>
		Unix = Lf
	}
}
