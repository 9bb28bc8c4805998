using System.Net;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Logs accepted and refused connections.
	/// </summary>
	public interface IConnectionLog
	{
		void LogSuccessfulConnection(IPEndPoint endpoint);

		/// <summary>
		/// Logs a refused connection with the reason and an event id that tells the kind of refusal.
		/// </summary>
		void LogRefusedConnection(IPEndPoint endpoint, string reason, int eventId);
	}
}
