using System.Data.SqlClient;
using System.Diagnostics;

namespace Brarebex.EvdaDor.Data.Installer
{
	/// <summary>
	/// Runs the scripts of one <see cref="Update"/> in order, inside one transaction if the update
	/// is transactional.
	/// </summary>
	internal class UpdateInstaller
	{
		private readonly Update _Update;
		private readonly SqlConnection _Connection;

		public UpdateInstaller(Update update, SqlConnection connection)
		{
			_Update = update;
			_Connection = connection;
		}

		/// <summary>
		/// Indents the trace; the caller unindents it after the update.
		/// </summary>
		public void Execute()
		{
			Trace.WriteLine($"Installing update {_Update.Version}");
			Trace.Indent();

			if (_Update.IsTransactional)
			{
				// A failing script rolls back all scripts of the update when the transaction is
				// disposed without commit.
				using (SqlTransaction transaction = _Connection.BeginTransaction())
				{
					foreach (string script in _Update.UpdateScripts)
					{
						new ScriptUpdate(script).InstallUpdate(_Connection, transaction);
					}

					transaction.Commit();
				}
			}
			else
			{
				foreach (string script in _Update.UpdateScripts)
				{
					new ScriptUpdate(script).InstallUpdate(_Connection, null);
				}
			}
		}
	}
}
