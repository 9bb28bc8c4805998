/*
 * Rebuilds SQL Server indexes whose average fragmentation exceeds 50 percent, as a background job
 * on the Dispatcher. Each run opens a context through the database service, lists the fragmented
 * named indexes and rebuilds them one by one. Only a failure leads to a later run: it logs a
 * warning and queues the job again two hours later.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Data
{
	public class IndexDefragmentation
	{
		private readonly Trace _Trace;
		private readonly IDatabaseService _DatabaseService;

		public IndexDefragmentation(Trace trace, IDatabaseService databaseService)
		{
			_Trace = trace;
			_DatabaseService = databaseService;

			// The first run starts with the defragmentation; a failed run schedules the next one.
			Dispatcher.RegisterCallback(TimeSpan.Zero, DefragIndexesAsync);
		}

		/// <summary>
		/// Because the whole body sits inside the try, exceptions from the awaited rebuilds also
		/// reach the catch block.
		/// </summary>
		private async void DefragIndexesAsync()
		{
			try
			{
				using (IndexFragmentationDataContext context = _DatabaseService.CreateDbContext<IndexFragmentationDataContext>())
				{
					// Allows each command up to 600 seconds, covering both the statistics query
					// and every rebuild.
					context.Database.CommandTimeout = 600;

					const string query = @"SELECT
												dbschemas.[name] as 'Schema', 
												dbtables.[name] as 'Table', 
												dbindexes.[name] as 'Index'
											FROM sys.dm_db_index_physical_stats (DB_ID(), NULL, NULL, NULL, NULL) AS indexstats
											INNER JOIN sys.tables dbtables on dbtables.[object_id] = indexstats.[object_id]
											INNER JOIN sys.schemas dbschemas on dbtables.[schema_id] = dbschemas.[schema_id]
											INNER JOIN sys.indexes AS dbindexes ON dbindexes.[object_id] = indexstats.[object_id]
											AND indexstats.index_id = dbindexes.index_id
											WHERE indexstats.database_id = DB_ID()
											  and indexstats.avg_fragmentation_in_percent > 50
											  and dbindexes.[name] is not null";

					DbRawSqlQuery<IndexFragmentation> indexes = context.Database.SqlQuery<IndexFragmentation>(query);
					foreach (IndexFragmentation result in indexes)
					{
						// Names are concatenated into the DDL, so each is bracket-quoted through
						// EscapeIdentifier; e.g. a table named a]b becomes [a]]b].
						await context.Database.ExecuteSqlCommandAsync(@"ALTER INDEX [" + EscapeIdentifier(result.Index) + "] ON [" + EscapeIdentifier(result.Schema) + "].[" + EscapeIdentifier(result.Table) + "] REBUILD PARTITION = ALL ");
					}
				}
			}
			catch (Exception ex)
			{
				_Trace.ExceptionAsWarning(2919, ex, "An attempt do defragment database indexes failed. Retrying in a few hours. Error: {0}", ex.Message);
				Dispatcher.RegisterCallback(TimeSpan.FromHours(2), DefragIndexesAsync);
			}
		}

		private static string EscapeIdentifier(string name)
		{
			// Doubling ] keeps the name inside its bracketed identifier; null stays null.
			return name?.Replace("]", "]]");
		}

	    [UsedImplicitly]
		private class IndexFragmentationDataContext : DbContext
		{
			public IndexFragmentationDataContext(string nameOrConnectionString) : base(nameOrConnectionString)
			{ }
		}

	    [UsedImplicitly]
		private sealed class IndexFragmentation
		{
			public string Schema { get; set; }
			public string Table { get; set; }
			public string Index { get; set; }
		}
	}
}
