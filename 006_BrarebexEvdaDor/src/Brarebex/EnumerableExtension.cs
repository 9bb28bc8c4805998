using System.Collections.Generic;
using System.Linq;

namespace Brarebex
{
	/// <summary>
	/// Extension methods for sequences.
	/// </summary>
	public static class EnumerableExtension
	{
		/// <summary>
		/// Concatenates the string representations of all items, using <paramref name="separator"/> between them.
		/// A null sequence gives an empty string.
		/// </summary>
		public static string Join<T>(this IEnumerable<T> source, string separator)
		{
			return source == null ? string.Empty : string.Join(separator, source);
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
		{
			return source == null || !source.Any();
		}

		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source)
		{
			return source != null && source.Any();
		}
	}
}
