namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// How the addresses of an S/MIME signer certificate must match, or matched, the sender of the
	/// mail. The first three members state a requirement, the last three an outcome.
	/// </summary>
	public enum SMimeSignerAddressMatching
	{
		/// <summary>
		/// The matching was not checked.
		/// </summary>
		NotChecked,

		AllowAnyAddress,

		RequireDomainMatch,

		RequireExactMatch,

		/// <summary>
		/// A certificate address equals the sender address.
		/// </summary>
		ExactMatch,

		/// <summary>
		/// A certificate address has the domain of the sender address.
		/// </summary>
		DomainMatch,

		/// <summary>
		/// No certificate address matches the sender address.
		/// </summary>
		NoMatch
	}
}
