namespace Brarebex.EvdaDor.Dmarc
{
	/// <summary>
	/// Defines the canonicalization algorithms of DKIM (RFC 6376, section 3.4).
	/// </summary>
	public enum DkimCanonicalization
	{
		/// <summary>
		/// The canonicalization is not supported.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The "simple" canonicalization, which tolerates almost no modification.
		/// </summary>
		Simple = 1,

		/// <summary>
		/// The "relaxed" canonicalization, which tolerates common modifications such as
		/// whitespace replacement and header field line rewrapping.
		/// </summary>
		Relaxed = 2
	}
}
