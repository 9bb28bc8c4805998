namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Specifies how line breaks are handled.
	/// </summary>
	public enum LineBreakHandling
	{
		/// <summary>
		/// No special handling of line breaks.
		/// </summary>
		None,

		/// <summary>
		/// Hard line breaks.
		/// </summary>
		Hard,

		/// <summary>
		/// Soft line breaks.
		/// </summary>
		Soft
	}
}
