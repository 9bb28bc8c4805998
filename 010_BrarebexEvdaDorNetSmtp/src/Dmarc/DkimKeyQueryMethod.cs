namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Defines how a dkim public key is transmitted.
	/// </summary>
	public enum DkimKeyQueryMethod
	{
		/// <summary>
		/// Undefined; invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// Unknown and unsupported query type.
		/// </summary>
		Unknown,

		/// <summary>
		/// A query type for DKIM as defined by the standards do query keys.
		/// </summary>
		DnsText
	}
}
