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
	}
}
