using System;
using System.Collections.Generic;
using System.Linq;

using InfiniTec.Collection.Generic;

namespace Brarebex.Collections.Generic
{
	/// <summary>
	/// Extension methods for <see cref="ICollection{T}"/>.
	/// </summary>
	public static class CollectionExtension
	{
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			AddRange(collection, items, false);
		}

		/// <summary>
		/// Adds all <paramref name="items"/> to the collection. With <paramref name="skipExisting"/> set, an item
		/// the collection already contains is not added again.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items, bool skipExisting)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			// Materialized first, so adding a collection to itself does not change it while it is enumerated.
			foreach (T item in items.ToList())
			{
				if (skipExisting && collection.Contains(item))
				{
					continue;
				}

				collection.Add(item);
			}
		}

		/// <summary>
		/// Removes all items that match <paramref name="match"/>.
		/// </summary>
		/// <returns>The number of removed items.</returns>
		public static int RemoveAll<T>(this ICollection<T> collection, Predicate<T> match)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			if (match == null)
			{
				throw new ArgumentNullException(nameof(match));
			}

			return collection.Remove(item => match(item));
		}

		/// <summary>
		/// Removes each of <paramref name="items"/> from the collection.
		/// </summary>
		/// <returns>The number of removed items.</returns>
		public static int RemoveAll<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			return items.ToList().Count(collection.Remove);
		}

		/// <summary>
		/// Replaces the content of the collection with <paramref name="items"/>. The items are read completely
		/// before the collection is cleared, so they may be computed from the collection itself.
		/// </summary>
		public static void Replace<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			if (collection == null)
			{
				throw new ArgumentNullException(nameof(collection));
			}

			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			List<T> newItems = items.ToList();

			collection.Clear();
			foreach (T item in newItems)
			{
				collection.Add(item);
			}
		}
	}
}
