using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Data.Linq
{
	/// <summary>
	/// Saving where the values of this context win over concurrent changes to the same rows.
	/// </summary>
	public static class DbContextClientWinsExtension
	{
		/// <summary>
		/// Saves; when a row was changed meanwhile, its database values become the original values
		/// and the save is repeated, so this context's values are written. A row deleted meanwhile
		/// is no longer tracked.
		/// </summary>
		public static int SaveChangesClientWins([NotNull] this DbContext context)
		{
			while (true)
			{
				try
				{
					return context.SaveChanges();
				}
				catch (DbUpdateConcurrencyException exception)
				{
					foreach (DbEntityEntry entry in exception.Entries)
					{
						RefreshOriginalValues(entry, entry.GetDatabaseValues());
					}
				}
			}
		}

		/// <summary>
		/// The asynchronous form of <see cref="SaveChangesClientWins"/>.
		/// </summary>
		public static async Task<int> SaveChangesClientWinsAsync([NotNull] this DbContext context, CancellationToken cancellationToken)
		{
			while (true)
			{
				try
				{
					return await context.SaveChangesAsync(cancellationToken);
				}
				catch (DbUpdateConcurrencyException exception)
				{
					foreach (DbEntityEntry entry in exception.Entries)
					{
						RefreshOriginalValues(entry, await entry.GetDatabaseValuesAsync(cancellationToken));
					}
				}
			}
		}

		private static void RefreshOriginalValues(DbEntityEntry entry, DbPropertyValues databaseValues)
		{
			if (databaseValues == null)
			{
				entry.State = EntityState.Detached;
			}
			else
			{
				entry.OriginalValues.SetValues(databaseValues);
			}
		}
	}
}
