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

		/// <summary>
		/// Concatenates the string representations of all items like <see cref="Join{T}(IEnumerable{T}, string)"/>, but puts
		/// <paramref name="lastSeparator"/> before the last item ("a, b and c"); a null <paramref name="lastSeparator"/> uses <paramref name="separator"/>.
		/// </summary>
		public static string Join<T>(this IEnumerable<T> source, string separator, string lastSeparator)
		{
			if (source == null)
				return string.Empty;

			var items = source.Select(e => e?.ToString()).ToList();
			if (items.Count < 2 || lastSeparator == null)
				return string.Join(separator, items);

			return string.Join(separator, items.Take(items.Count - 1)) + lastSeparator + items[items.Count - 1];
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
		{
			return source == null || !source.Any();
		}

		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source)
		{
			return source != null && source.Any();
		}

		/// <summary>
		/// Tells whether both sequences hold the same items as many times each, in any order.
		/// </summary>
		public static bool IsEquivalant<T>(this IEnumerable<T> source, IEnumerable<T> other)
		{
			var left = source.ToList();
			var right = other.ToList();
			if (left.Count != right.Count)
				return false;

			foreach (var item in left)
			{
				if (!right.Remove(item))
					return false;
			}

			return true;
		}
	}
}
