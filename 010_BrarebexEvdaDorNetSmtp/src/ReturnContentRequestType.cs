namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines what to include in DSN notification mails.
	/// </summary>
	public enum ReturnContentRequestType
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// Return full body.
		/// </summary>
		Full,

		/// <summary>
		/// Return only headers.
		/// </summary>
		HeadersOnly
	}
}
