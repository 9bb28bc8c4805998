using System;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// The directions a mail travels through the gateway.
	/// </summary>
	[Flags]
	public enum MailDirections
	{
		/// <summary>
		/// No direction.
		/// </summary>
		None = 0,

		/// <summary>
		/// From an external sender to an internal recipient.
		/// </summary>
		Inbound = 1,

		/// <summary>
		/// From an internal sender to an external recipient.
		/// </summary>
		Outbound = 2
	}
}
