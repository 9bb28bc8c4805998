namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Content-Disposition parameters that are used by EvdaDor.
	/// </summary>
	internal static class ContentDispositionParameters
	{
		/// <summary>
		/// Defines the parameter for the filename.
		/// </summary>
		public const string Filename = "filename";
	}
}
