namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// What the SMTP session does with a connection or mail after it has been processed.
	/// </summary>
	public enum SmtpAction
	{
		/// <summary>
		/// The mail is accepted and dispatched.
		/// </summary>
		Success,

		/// <summary>
		/// The mail is accepted, but handled internally and not dispatched.
		/// </summary>
		SuccessDoNotDispatch,

		/// <summary>
		/// The connection is refused with a transient (4xx) reply; the client may try again later.
		/// </summary>
		TerminateTemporarily,

		/// <summary>
		/// The connection is refused with a permanent (5xx) reply.
		/// </summary>
		TerminatePermanent
	}
}
