namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines how we handle duplicate headers in a mail.
	/// </summary>
	public enum DuplicateHeaderOption
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// Replace all values of the header with the new one.
		/// </summary>
		Overwrite,

		/// <summary>
		/// Merge all other values in the header to the new value.
		/// </summary>
		Merge,

		/// <summary>
		/// Do not add the new header.
		/// </summary>
		DoNotAdd
	}
}
