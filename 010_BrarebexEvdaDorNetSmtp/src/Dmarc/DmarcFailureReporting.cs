using System;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Defines when to send a failure report for messages that do not comply with DMARC.
	/// </summary>
	[Flags]
	public enum DmarcFailureReporting
	{
		/// <summary>
		/// Default is to not send failure reports.
		/// </summary>
		None = 0,
		/// <summary>
		/// Send for all messages where DMARC failed.
		/// </summary>
		AllFailed = 0x1,
		/// <summary>
		/// Send for all messages where any of the DMARC checks failed.
		/// </summary>
		AnyFailed = 0x2,
		/// <summary>
		/// Send for all messages where DKIM failed.
		/// </summary>
		DkimFailed = 0x4,
		/// <summary>
		/// Send for all messages where SPF failed.
		/// </summary>
		SpfFailed = 0x8
	}
}
