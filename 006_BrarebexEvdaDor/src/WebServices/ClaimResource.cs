namespace Brarebex.EvdaDor.WebServices
{
	/// <summary>
	/// The resources a <see cref="ClaimsAuthorizeAttribute"/> checks; each is a claim value.
	/// </summary>
	public static class ClaimResource
	{
		/// <summary>
		/// The large files stored on the web portal.
		/// </summary>
		public const string LargeFiles = "LargeFiles";
	}
}
