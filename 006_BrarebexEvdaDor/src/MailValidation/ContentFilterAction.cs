using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Base of the named actions that the entries of content filter sets refer to.
	/// </summary>
	[Serializable]
	[KnownType(typeof(SmtpContentFilterAction))]
	[KnownType(typeof(WebPortalContentFilterAction))]
	public abstract class ContentFilterAction
	{
		/// <summary>
		/// Gets or sets the name by which the entries of content filter sets refer to the action.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the mail or file is held until an administrator approves it.
		/// </summary>
		public bool RequireAdministrativeApproval { get; set; }

		/// <summary>
		/// Gets or sets the time after which a held mail or file is approved without an administrator,
		/// or <c>null</c> if it waits for one.
		/// </summary>
		public TimeSpan? AutoApproveThreshold { get; set; }

		/// <summary>
		/// Returns how severe the action is; where filter sets disagree, the most severe action wins.
		/// </summary>
		public abstract int GetSeverity();
	}
}
