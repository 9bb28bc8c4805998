namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// Which resolver answers a query.
	/// </summary>
	public enum DnsResolverType
	{
		/// <summary>
		/// The internal resolver for local names, the external one for the rest.
		/// </summary>
		Auto,

		/// <summary>
		/// The DNS servers of the network interfaces.
		/// </summary>
		Internal,

		/// <summary>
		/// The configured DNS servers.
		/// </summary>
		External,
	}
}
