namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The class of an SMTP reply (RFC 5321) and of an enhanced status code (RFC 3463). The values
	/// are the leading digit of the code, so a digit can be cast directly to this enum.
	/// </summary>
	public enum StatusCodeSeverity
	{
		/// <summary>
		/// 2xx (and 3xx) replies, enhanced class 2: the action succeeded.
		/// </summary>
		Positive = 2,

		/// <summary>
		/// 4xx replies, enhanced class 4: the action failed, but may succeed when retried later.
		/// </summary>
		TransientNegative = 4,

		/// <summary>
		/// 5xx replies, enhanced class 5: the action failed and will fail again if retried unchanged.
		/// </summary>
		PermanentNegative = 5
	}
}
