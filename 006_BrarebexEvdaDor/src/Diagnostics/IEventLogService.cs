using System.Collections.Generic;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Provides access to the event log entries of the roles.
	/// </summary>
	public interface IEventLogService
	{
		IEnumerable<EventLogEntry> GetEvents(LogEntryTypes logEntryTypes, EvdaDorRoles roles, int rowOffset, int rowCount);
	}
}
