using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;

namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// The Entity Framework configuration of the product: contexts use SQL Server, so no
	/// configuration file needs to name the provider.
	/// </summary>
	public class EvdaDorDbConfiguration : DbConfiguration
	{
		public EvdaDorDbConfiguration()
		{
			SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
			SetDefaultConnectionFactory(new SqlConnectionFactory());
		}
	}
}
