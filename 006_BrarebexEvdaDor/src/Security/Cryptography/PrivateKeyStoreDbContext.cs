/*
 * Entity Framework context exposing the user key table as Keys. It takes a connection string or
 * its name.
 */
using System.Data.Entity;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	public class PrivateKeyStoreDbContext : DbContext, IDatabaseKeyContext<UserCryptographicKey>
	{
		public PrivateKeyStoreDbContext(string nameOrConnectionString)
			: base(nameOrConnectionString)
		{
		}

		public virtual DbSet<UserCryptographicKey> Keys { get; set; }
	}
}
