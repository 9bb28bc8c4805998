namespace Brarebex.Net
{
	/// <summary>
	/// Defines the DNSSEC status of a DNS answer. The values match those of the resolver's
	/// validation result, so one converts into the other by a cast.
	/// </summary>
	public enum DnsSecStatus
	{
		/// <summary>
		/// The status could not be determined.
		/// </summary>
		Indeterminate = 0,

		/// <summary>
		/// The answer is not signed.
		/// </summary>
		Insecure = 1,

		/// <summary>
		/// The answer is signed and validated.
		/// </summary>
		Secure = 2,

		/// <summary>
		/// The signature of the answer is invalid.
		/// </summary>
		Bogus = 3,
	}
}
