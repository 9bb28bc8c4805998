using System.Data.Entity;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// A database context holding the rows of a key store.
	/// </summary>
	public interface IDatabaseKeyContext<TDatabaseKey> where TDatabaseKey : class, ICryptographicKey
	{
		DbSet<TDatabaseKey> Keys { get; }
	}
}
