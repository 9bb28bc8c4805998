using System.Data.Entity;
using System.Data.SqlClient;

namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// Provides methods to access the configured SQL Server database.
	/// </summary>
	public interface IDatabaseService
	{
		/// <summary>
		/// Creates an open connection; the caller disposes it.
		/// </summary>
		SqlConnection CreateConnection(DatabaseAuthentication authentication = null);

		TContext CreateDbContext<TContext>()
			where TContext : DbContext;
	}
}
