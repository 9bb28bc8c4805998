namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// What happens to a mail that fails the policy of the sender's domain (for example DMARC with
	/// the policy "reject" or "quarantine").
	/// </summary>
	public enum PolicyFailureHandling
	{
		/// <summary>
		/// The failure is recorded; the mail is processed as usual.
		/// </summary>
		Ignore,

		/// <summary>
		/// The mail is rejected.
		/// </summary>
		Reject,

		/// <summary>
		/// The mail is held in quarantine.
		/// </summary>
		Quarantine
	}
}
