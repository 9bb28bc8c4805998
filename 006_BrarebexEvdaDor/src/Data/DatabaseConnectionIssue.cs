/*
 * Reports the state of the database connection as an issue: an error while the connection is
 * broken, and information once it is restored. Both states share one Id and one claim resource,
 * and the message names the database and the server.
 */
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Properties;

namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// Tells that the configured database cannot be reached, or can be reached again.
	/// </summary>
	internal sealed class DatabaseConnectionIssue : IIssue
	{
		private readonly bool _IsConnected;
		private readonly string _DatabaseName;
		private readonly string _ServerName;

		public DatabaseConnectionIssue(bool isConnected, string databaseName, string serverName)
		{
			_IsConnected = isConnected;
			_DatabaseName = databaseName;
			_ServerName = serverName;
		}

		public Severity Severity => _IsConnected ? Severity.Information : Severity.Error;

		public string Id => "DatabaseConnection";

		public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";

		public void Format(FormatAction formatAction)
		{
			// The template is picked by the state; both templates receive the database name as the
			// first argument and the server name as the second.
			formatAction(_IsConnected ? Resources.DatabaseConnectionIssue_Restored : Resources.DatabaseConnectionIssue_Broken, _DatabaseName, _ServerName);
		}
	}
}
