namespace Brarebex.EvdaDor.MailsOnHold
{
	/// <summary>
	/// The reason a mail was put on hold. The web services filter by these categories with the
	/// flags of FailedMailProcessCategories, which carry the same names.
	/// </summary>
	public enum FailedMailProcessCategory
	{
		/// <summary>
		/// No category.
		/// </summary>
		None,

		/// <summary>
		/// The mail waits for a key to encrypt it with.
		/// </summary>
		WaitingForEncryptionKey,

		/// <summary>
		/// The mail could not be signed with a qualified signature.
		/// </summary>
		QualifiedSigningIssue,

		/// <summary>
		/// The qualified signature of the mail could not be verified.
		/// </summary>
		QualifiedVerificationIssue,

		/// <summary>
		/// The mail could not be delivered as a legally compliant mail.
		/// </summary>
		LegallyCompliantMailDeliveryIssue,

		/// <summary>
		/// The mail is held by the attachment manager.
		/// </summary>
		AttachmentManager,

		/// <summary>
		/// The mail waits for the result of a content filter.
		/// </summary>
		WaitingForContentFilter,

		/// <summary>
		/// The qualified signature of the mail is retried.
		/// </summary>
		RetryQualifiedSignature
	}
}
