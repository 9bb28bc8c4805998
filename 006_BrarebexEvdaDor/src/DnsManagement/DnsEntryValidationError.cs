namespace Brarebex.EvdaDor.DnsManagement
{
	/// <summary>
	/// Why a monitored DNS entry failed its check.
	/// </summary>
	public enum DnsEntryValidationError
	{
		/// <summary>
		/// The entry is there.
		/// </summary>
		None,

		/// <summary>
		/// The name does not exist.
		/// </summary>
		DnsRecordMissing,

		/// <summary>
		/// The lookup failed.
		/// </summary>
		Error,
	}
}
