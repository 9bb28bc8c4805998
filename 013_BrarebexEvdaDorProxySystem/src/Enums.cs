namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// Describes the state in which an SMTP conversation has stopped working. E.g. when having
	/// stage <code>SendData</code>, then there seems to be a problem during sending the data
	/// of the mail.
	/// </summary>
	public enum SmtpConversationErrorStage
	{
		/// <summary>
		/// The communication has stopped without having a problem.
		/// </summary>
		None,
		/// <summary>
		/// DNS resolution finished without finding an MX, A or AAAA record for the VERP domain.
		/// </summary>
        NoServiceFound,
		/// <summary>
		/// The connection failed after sending EHLO. This can indicate a failed login.
		/// </summary>
		Ehlo,
		/// <summary>
		/// The TLS handshake failed.
		/// </summary>
		TlsHandshake,
		/// <summary>
		/// The connection broke while sending MAIL FROM. The sender address was invalid.
		/// </summary>
		MailFrom,
		/// <summary>
		/// The connection broke while sending RCTP TO. The recipient's address was invalid.
		/// </summary>
		RcptTo,
		/// <summary>
		/// The connection broke after sending DATA.
		/// </summary>
		Data,
		/// <summary>
		/// The final dot after DATA failed.
		/// </summary>
		DataCommit,
		/// <summary>
		/// The connection failed during authentication.
		/// </summary>
		Authentication
	}

	/// <summary>
	/// Defines the scopes for <see cref="StateDictionary"/>
	/// </summary>
	public enum StateScope
	{
		/// <summary>
		/// No scope defined. Do not use state dictionaries with this scope.
		/// </summary>
		None = 0,

		/// <summary>
		/// Lifetime is a single mail transaction. No state is inherited through rules.
		/// </summary>
		Transaction,

		/// <summary>
		/// Lifetime is the whole connection. The state is also inherited through the rules to the next transaction.
		/// </summary>
		Connection
	}
}
