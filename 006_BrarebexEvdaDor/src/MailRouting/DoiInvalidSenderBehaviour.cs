namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// What the DOI send connector does with a mail whose sender may not send into the DOI network.
	/// </summary>
	public enum DoiInvalidSenderBehaviour
	{
		/// <summary>
		/// The mail is rejected with a non-delivery report.
		/// </summary>
		Reject,

		/// <summary>
		/// The mail is delivered without the DOI connector, by the other send connectors.
		/// </summary>
		DeliverWithoutDoi
	}
}
