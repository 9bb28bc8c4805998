using System.Collections.Generic;
using System.Linq;

namespace Brarebex.Collections.Generic
{
	/// <summary>
	/// Extension methods that create sequences.
	/// </summary>
	public static class EnumerableExtension
	{
		/// <summary>
		/// Wraps a single item into a sequence that contains just this item.
		/// </summary>
		public static IEnumerable<T> AsEnumerable<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// Switches a query to in-memory evaluation, as <see cref="Enumerable.AsEnumerable{TSource}"/> does. Without
		/// this overload, the single item overload would wrap the query itself into a sequence.
		/// </summary>
		public static IEnumerable<T> AsEnumerable<T>(this IQueryable<T> source)
		{
			return Enumerable.AsEnumerable(source);
		}

		/// <summary>
		/// Switches an Entity Framework query (such as the result of AsNoTracking) to in-memory
		/// evaluation, for the same reason as the <see cref="IQueryable{T}"/> overload.
		/// </summary>
		public static IEnumerable<T> AsEnumerable<T>(this System.Data.Entity.Infrastructure.DbQuery<T> source)
			where T : class
		{
			return Enumerable.AsEnumerable(source);
		}
	}
}
