using System;

namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// Watches the connection to the database and tells when it works again.
	/// </summary>
	public interface IDatabaseMonitor
	{
		/// <summary>
		/// Gets whether the last check reached the database; <c>null</c> before the first check.
		/// </summary>
		bool? IsConnectionOk { get; }

		event EventHandler ConnectionRestored;

		void Initialize(string tableNameToQuery);

		void ReportBrokenConnection(Exception ex);
	}
}
