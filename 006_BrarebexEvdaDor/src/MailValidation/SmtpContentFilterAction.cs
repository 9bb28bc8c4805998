using System;
using System.Globalization;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// The action the content filter takes for one attachment of a mail.
	/// </summary>
	[Serializable]
	public sealed class SmtpContentFilterAction : ContentFilterAction
	{
		/// <summary>
		/// Gets a new action of type <see cref="SmtpContentFilterActionType.None" />, the result when no
		/// filter entry matches. Each call returns a new instance, because callers change the
		/// returned action.
		/// </summary>
		public static SmtpContentFilterAction None => new SmtpContentFilterAction { ActionType = SmtpContentFilterActionType.None };

		public SmtpContentFilterActionType ActionType { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the recipient must enter a password to get the
		/// attachment; such an attachment is always kept on the Web Portal.
		/// </summary>
		public bool IsAttachmentPasswordRequired { get; set; }

		/// <summary>
		/// Reject is the most severe, then Remove, then the obsolete types that keep the attachment on the
		/// Web Portal, then Allow and None.
		/// </summary>
		public override int GetSeverity()
		{
			switch (ActionType)
			{
				case SmtpContentFilterActionType.Reject:
					return 4;
				case SmtpContentFilterActionType.Remove:
					return 3;
				case SmtpContentFilterActionType.UploadToWebPortal:
				case SmtpContentFilterActionType.ReplaceDangerousFileTypeAttachments:
					return 2;
				case SmtpContentFilterActionType.Allow:
					return 1;
				default:
					return 0;
			}
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"{0} (password required: {1}, keep on Web Portal: {2})",
				ActionType,
				IsAttachmentPasswordRequired,
				KeepAttachmentOnWebPortal);
		}
	}
}
