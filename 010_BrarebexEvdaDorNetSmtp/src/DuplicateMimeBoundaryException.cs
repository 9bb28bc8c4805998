namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Message has the same boundary set multiple times.
	/// </summary>
	public sealed class DuplicateMimeBoundaryException : DecodingException
	{
		/// <summary>
		/// Ctor. Creates a new DuplicateMimeBoundaryException using the specified boundary.
		/// </summary>
		public DuplicateMimeBoundaryException(string boundary) : base("The boundary " + boundary + " is used multiple times within the mail.")
		{ }
	}
}
