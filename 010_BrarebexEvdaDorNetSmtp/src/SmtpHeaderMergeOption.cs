namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines how to merge values from different textual representations.
	/// </summary>
	public enum SmtpHeaderMergeOption
	{
		/// <summary>
		/// Do not process.
		/// </summary>
		None,

		/// <summary>
		/// Append the new value at the end of the existing text.
		/// </summary>
		Append,

		/// <summary>
		/// Replace the existing text.
		/// </summary>
		ReplaceExisting,

		/// <summary>
		/// Keep the existing text; do not add the new text.
		/// </summary>
		KeepExisting
	}
}
