namespace Brarebex.EvdaDor
{
	/// <summary>
	/// The outcome of delivering a mail, overall or for one recipient.
	/// </summary>
	public enum DeliveryStatus
	{
		/// <summary>
		/// No status has been set.
		/// </summary>
		None,

		/// <summary>
		/// The mail was not delivered because a mandatory encryption could not be performed.
		/// </summary>
		CannotEncrypt,

		/// <summary>
		/// The mail was put on hold instead of being delivered.
		/// </summary>
		PutOnHold
	}
}
