namespace Brarebex.EvdaDor.WebServices
{
	/// <summary>
	/// The actions a <see cref="ClaimsAuthorizeAttribute"/> checks; each is a claim type.
	/// </summary>
	public static class ClaimType
	{
		/// <summary>
		/// Reading (and uploading to) a resource.
		/// </summary>
		public const string Read = "Read";
	}
}
