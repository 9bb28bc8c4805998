using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Data.Linq
{
	/// <summary>
	/// SQL statements run through an Entity Framework context.
	/// </summary>
	public static class DatabaseExtension
	{
		private const int SqlServerDeadlockError = 1205;

		/// <summary>
		/// SQL Server takes at most 2100 parameters in one statement.
		/// </summary>
		private const int MaxParametersPerStatement = 2000;

		/// <summary>
		/// Runs a statement in a transaction of the given isolation level, and runs it again when
		/// SQL Server chose it as a deadlock victim, at most <paramref name="attempts"/> times in all.
		/// The parameters are created anew for every attempt, because a parameter belongs to one
		/// command.
		/// </summary>
		public static async Task ExecuteSqlWithRetryAsync([NotNull] this Database database, [NotNull] string sql, [NotNull] Func<SqlParameter>[] parameterFactories,
		                                                  CancellationToken cancellationToken, int attempts, IsolationLevel isolationLevel)
		{
			for (var attempt = 1;; attempt++)
			{
				try
				{
					using (var transaction = database.BeginTransaction(isolationLevel))
					{
						await database.ExecuteSqlCommandAsync(TransactionalBehavior.DoNotEnsureTransaction, sql, cancellationToken,
						                                      parameterFactories.Select(factory => (object)factory()).ToArray());
						transaction.Commit();
					}

					return;
				}
				catch (SqlException ex) when (ex.Number == SqlServerDeadlockError && attempt < attempts && !cancellationToken.IsCancellationRequested)
				{
				}
			}
		}

		/// <summary>
		/// Deletes the rows of the entity's table whose column, given by <paramref name="column"/>,
		/// holds one of <paramref name="values"/>. The table and column names come from their
		/// <see cref="TableAttribute"/> and <see cref="ColumnAttribute"/>, else from the class and
		/// property names. Returns the number of rows deleted.
		/// </summary>
		public static int DeleteByColumn<TEntity, TValue>([NotNull] this DbContext context, [NotNull] Expression<Func<TEntity, TValue>> column, [NotNull] IEnumerable<TValue> values)
			where TEntity : class
		{
			var property = (column.Body as MemberExpression)?.Member as PropertyInfo
			               ?? throw new ArgumentException("The expression must select a property of the entity.", nameof(column));

			var table = typeof(TEntity).GetCustomAttribute<TableAttribute>();
			var tableName = table?.Schema == null
				                ? QuoteName(table?.Name ?? typeof(TEntity).Name)
				                : QuoteName(table.Schema) + "." + QuoteName(table.Name);
			var columnName = QuoteName(property.GetCustomAttribute<ColumnAttribute>()?.Name ?? property.Name);

			var deleted = 0;
			var valueList = values.ToList();

			for (var offset = 0; offset < valueList.Count; offset += MaxParametersPerStatement)
			{
				var batch = valueList.Skip(offset).Take(MaxParametersPerStatement).ToList();
				var parameters = batch.Select((value, index) => new SqlParameter("@p" + index, (object)value ?? DBNull.Value)).ToArray();
				var sql = $"DELETE FROM {tableName} WHERE {columnName} IN ({string.Join(", ", parameters.Select(p => p.ParameterName))})";

				deleted += context.Database.ExecuteSqlCommand(sql, parameters.Cast<object>().ToArray());
			}

			return deleted;
		}

		private static string QuoteName(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
