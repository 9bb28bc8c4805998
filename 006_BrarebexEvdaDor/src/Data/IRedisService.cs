using StackExchange.Redis;

namespace Brarebex.EvdaDor.Data
{
	/// <summary>
	/// Gives access to the Redis cache.
	/// </summary>
	public interface IRedisService
	{
		/// <summary>
		/// Gets the database of the shared Redis connection.
		/// </summary>
		IDatabase GetConnection();
	}
}
