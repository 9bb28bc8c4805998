namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// How much a receive connector delays its replies to clients that behave like spam senders.
	/// </summary>
	public enum TarpittingLevel
	{
		/// <summary>
		/// Replies are not delayed.
		/// </summary>
		None,

		Low,

		Medium,

		High
	}
}
