namespace Brarebex.EvdaDor.ProxySystem.FailedMailProcessing
{
	/// <summary>
	/// Describes the reason why an entity was expired.
	/// </summary>
	public enum ExpirationReason
	{
		/// <summary>
		/// The entity was never expired or the reason is unknown.
		/// </summary>
		None,

		/// <summary>
		/// The entity was expired because the retention time exceeded.
		/// </summary>
		Expired,

		/// <summary>
		/// The entity was expired because the user deleted the mail.
		/// </summary>
		Deleted
	}

	/// <summary>
	/// Defines the execution status for a mail.
	/// </summary>
	public enum MailOnHoldExecutionStatus
	{
		/// <summary>
		/// The mail is unknown.
		/// </summary>
		None,

		/// <summary>
		/// The mail is waiting for an operation.
		/// </summary>
		Waiting,

		/// <summary>
		/// The mail on hold is currently processed.
		/// </summary>
		Processing,

		/// <summary>
		/// The mail on hold is being retried.
		/// </summary>
		Retrying,

		/// <summary>
		/// The backend returned an error.
		/// </summary>
		Error
	}

	/// <summary>
	/// Defines the cryptographic operation which has been performed or needs to be performed.
	/// </summary>
	public enum CryptographicOperation
	{
		/// <summary>
		/// No cryptographic operation. Error.
		/// </summary>
		None,

		/// <summary>
		/// The mail has to be signed.
		/// </summary>
		Signing,

		/// <summary>
		/// The mail's signature has been checked.
		/// </summary>
		SignatureVerification
	}
}
