namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Why the processing of a mail ended without the mail being passed on.
	/// </summary>
	public enum RejectReason
	{
		/// <summary>
		/// The mail was not rejected.
		/// </summary>
		None,

		/// <summary>
		/// The mail is handled by the gateway itself and is not dispatched.
		/// </summary>
		HandleInternal
	}
}
