using System;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// The action the content filter takes for a file uploaded to the Web Portal.
	/// </summary>
	[Serializable]
	public sealed class WebPortalContentFilterAction : ContentFilterAction
	{
		/// <summary>
		/// Gets a new action of type <see cref="WebPortalContentFilterActionType.NoChange" />, the
		/// result when no filter entry matches.
		/// </summary>
		public static WebPortalContentFilterAction None => new WebPortalContentFilterAction { ActionType = WebPortalContentFilterActionType.NoChange };

		public WebPortalContentFilterActionType ActionType { get; set; }

		/// <summary>
		/// A rejected file is more severe than one taken as it is.
		/// </summary>
		public override int GetSeverity()
		{
			return ActionType == WebPortalContentFilterActionType.Reject ? 1 : 0;
		}
	}
}
