using System;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace Brarebex
{
	/// <summary>
	/// Cuts sequences by the summed size of their items.
	/// </summary>
	public static class EnumerableSizeExtension
	{
		/// <summary>
		/// Takes items from the start while their summed size stays within <paramref name="maxSize"/>.
		/// The first item is always taken, so one item larger than the limit still goes through.
		/// </summary>
		public static IEnumerable<T> LimitToSize<T>([NotNull] this IEnumerable<T> source, long maxSize, [NotNull] Func<T, long> sizeSelector)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (sizeSelector == null)
				throw new ArgumentNullException(nameof(sizeSelector));

			return LimitToSizeIterator(source, maxSize, sizeSelector);
		}

		private static IEnumerable<T> LimitToSizeIterator<T>(IEnumerable<T> source, long maxSize, Func<T, long> sizeSelector)
		{
			long total = 0;
			var isFirst = true;

			foreach (var item in source)
			{
				total += sizeSelector(item);

				if (!isFirst && total > maxSize)
					yield break;

				isFirst = false;
				yield return item;
			}
		}
	}
}
