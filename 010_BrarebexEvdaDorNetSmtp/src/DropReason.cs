namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines why a mail was dropped.
	/// </summary>
	public enum DropReason
	{
		/// <summary>
		/// Invalid for queries.
		/// </summary>
		None,

		/// <summary>
		/// The mail could not be encrypted.
		/// </summary>
		CannotEncrypt,

		/// <summary>
		/// The mail was put on hold.
		/// </summary>
		PutOnHold
	}
}
