namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// Which senders or recipients the address filter of a rule applies to.
	/// </summary>
	public enum AddressFilterType
	{
		/// <summary>
		/// Any address.
		/// </summary>
		Any,

		/// <summary>
		/// The addresses of local users.
		/// </summary>
		Internal,

		/// <summary>
		/// Addresses that do not belong to a local user.
		/// </summary>
		External,

		/// <summary>
		/// Only the addresses listed in the filter's entries.
		/// </summary>
		Listed
	}
}
