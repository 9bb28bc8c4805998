namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// What happens to an attachment that a content filter entry matches in a mail. The values are
	/// stored in the configuration and must not change.
	/// </summary>
	public enum SmtpContentFilterActionType
	{
		/// <summary>
		/// No entry matched; the attachment is passed on unchanged.
		/// </summary>
		None = 0,

		/// <summary>
		/// The attachment is passed on.
		/// </summary>
		Allow = 1,

		/// <summary>
		/// The attachment is removed from the mail.
		/// </summary>
		Remove = 2,

		/// <summary>
		/// The entire mail is rejected.
		/// </summary>
		Reject = 3,

		/// <summary>
		/// Obsolete: the attachment is uploaded to the Web Portal. Upgraded to <see cref="Allow" />
		/// with the attachment kept on the Web Portal.
		/// </summary>
		UploadToWebPortal = 4,

		/// <summary>
		/// Obsolete: dangerous attachments are replaced. Upgraded to <see cref="None" /> with the
		/// attachment kept on the Web Portal.
		/// </summary>
		ReplaceDangerousFileTypeAttachments = 5
	}
}
