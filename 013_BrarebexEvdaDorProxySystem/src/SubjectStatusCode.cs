namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The subject, that is the middle number, of an enhanced status code as defined by RFC 3463.
	/// </summary>
	public enum SubjectStatusCode
	{
		/// <summary>
		/// X.0.XXX Other or undefined status.
		/// </summary>
		OtherOrUndefined = 0,

		/// <summary>
		/// X.1.XXX Addressing status.
		/// </summary>
		Address = 1,

		/// <summary>
		/// X.2.XXX Mailbox status.
		/// </summary>
		Mailbox = 2,

		/// <summary>
		/// X.3.XXX Mail system status.
		/// </summary>
		MailSystem = 3,

		/// <summary>
		/// X.4.XXX Network and routing status.
		/// </summary>
		NetworkAndRouting = 4,

		/// <summary>
		/// X.5.XXX Mail delivery protocol status.
		/// </summary>
		MailDeliveryProtocol = 5,

		/// <summary>
		/// X.6.XXX Message content or media status.
		/// </summary>
		MessageContentOrMedia = 6,

		/// <summary>
		/// X.7.XXX Security or policy status.
		/// </summary>
		SecurityOrPolicy = 7
	}
}
