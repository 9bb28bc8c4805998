namespace Brarebex.Net
{
	/// <summary>
	/// Defines the outcome of a DNS query. The values up to <see cref="Refused" /> are the DNS
	/// response codes (RFC 1035, section 4.1.1).
	/// </summary>
	public enum DnsStatusCode
	{
		/// <summary>
		/// The query succeeded; it may still have returned no records.
		/// </summary>
		Ok = 0,

		/// <summary>
		/// The name server could not interpret the query.
		/// </summary>
		FormatError = 1,

		/// <summary>
		/// The name server failed, did not answer or could not be reached.
		/// </summary>
		NameServerFailure = 2,

		/// <summary>
		/// The domain name does not exist (NXDOMAIN).
		/// </summary>
		NoSuchDomain = 3,

		/// <summary>
		/// The name server does not support the query.
		/// </summary>
		NotImplemented = 4,

		/// <summary>
		/// The name server refused the query.
		/// </summary>
		Refused = 5,

		/// <summary>
		/// The query was not sent because the domain name is invalid.
		/// </summary>
		InvalidQuery = 1000
	}
}
