namespace Brarebex.EvdaDor.DnsManagement
{
	/// <summary>
	/// The record type of a monitored DNS entry.
	/// </summary>
	public enum DnsEntryType
	{
		None,
		A,
		Text,
	}
}
