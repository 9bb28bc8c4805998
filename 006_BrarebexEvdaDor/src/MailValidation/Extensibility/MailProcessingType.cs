namespace Brarebex.EvdaDor.MailValidation.Extensibility
{
	/// <summary>
	/// What a rule does with a mail that its filters rate as spam.
	/// </summary>
	public enum MailProcessingType
	{
		/// <summary>
		/// The mail is delivered; the actions of the rule may mark it.
		/// </summary>
		Pass,

		/// <summary>
		/// The mail is rejected during the SMTP conversation.
		/// </summary>
		Reject,

		/// <summary>
		/// The mail is held in quarantine.
		/// </summary>
		Quarantine,

		/// <summary>
		/// The mail is accepted and discarded without a notification.
		/// </summary>
		Delete
	}
}
