/*
 * Implements IDatabaseMonitor with a connection that always reads as OK, while Initialize and
 * ReportBrokenConnection do nothing.
 */
using Brarebex.EvdaDor.Data;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
	internal class FileSynchronizationServiceDatabaseMonitor : IDatabaseMonitor
	{
		public bool? IsConnectionOk => true;

		public event System.EventHandler ConnectionRestored;

		public void Initialize(string tableNameToQuery)
		{
		}

		public void ReportBrokenConnection(System.Exception ex)
		{
		}
	}
}
