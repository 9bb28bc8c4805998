using System;
using System.Data;

namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// Reads the engine, the edition and the size of the database of an open connection.
	/// </summary>
	public static class DatabaseInfoHelper
	{
		/// <summary>
		/// Gets the engine of the server of the open connection.
		/// </summary>
		public static EngineType GetEngineType(this IDbConnection connection)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT CAST(SERVERPROPERTY('EngineEdition') AS int)";
				object result = command.ExecuteScalar();
				return result is int engineEdition ? (EngineType)engineEdition : EngineType.Unknown;
			}
		}

		/// <summary>
		/// Gets the edition of the server of the open connection. The engine tells Express and
		/// the Desktop Engine (<see cref="SqlServerEdition.Core"/>); within an engine the edition name
		/// tells Web from Standard and Developer from Enterprise.
		/// </summary>
		public static SqlServerEdition GetSqlServerEdition(IDbConnection connection)
		{
			EngineType engineType = connection.GetEngineType();

			string edition;
			using (IDbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT CAST(SERVERPROPERTY('Edition') AS nvarchar(128))";
				edition = command.ExecuteScalar() as string ?? string.Empty;
			}

			switch (engineType)
			{
				case EngineType.Express:
					return SqlServerEdition.Express;
				case EngineType.Personal:
					return SqlServerEdition.Core;
				case EngineType.Standard:
					return edition.StartsWith("Web", StringComparison.OrdinalIgnoreCase) ? SqlServerEdition.Web : SqlServerEdition.Standard;
				case EngineType.Enterprise:
					return edition.StartsWith("Developer", StringComparison.OrdinalIgnoreCase) ? SqlServerEdition.Developer : SqlServerEdition.Enterprise;
				default:
					return SqlServerEdition.Unknown;
			}
		}

		/// <summary>
		/// Sets <see cref="DatabaseInfo.DataSize"/> and <see cref="DatabaseInfo.LogSize"/> to the
		/// allocated size of the data and log files of the current database.
		/// </summary>
		public static void GetDatabaseSize(IDbConnection connection, DatabaseInfo databaseInfo)
		{
			using (IDbCommand command = connection.CreateCommand())
			{
				// size counts 8 KB pages; type 1 is a log file.
				command.CommandText = "SELECT " +
									  "COALESCE(SUM(CASE WHEN type = 1 THEN 0 ELSE CAST(size AS bigint) END), 0) * 8192, " +
									  "COALESCE(SUM(CASE WHEN type = 1 THEN CAST(size AS bigint) ELSE 0 END), 0) * 8192 " +
									  "FROM sys.database_files";
				using (IDataReader reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						databaseInfo.DataSize = Convert.ToInt64(reader.GetValue(0));
						databaseInfo.LogSize = Convert.ToInt64(reader.GetValue(1));
					}
				}
			}
		}
	}
}
