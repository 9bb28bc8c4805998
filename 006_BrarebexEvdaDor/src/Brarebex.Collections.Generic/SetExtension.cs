using System;
using System.Collections.Generic;

namespace Brarebex.Collections.Generic
{
	/// <summary>
	/// Extension methods for <see cref="ISet{T}"/>.
	/// </summary>
	public static class SetExtension
	{
		/// <summary>
		/// Adds the item unless the set already contains it.
		/// </summary>
		/// <returns><see langword="true"/> if the item was added.</returns>
		public static bool TryAdd<T>(this ISet<T> set, T item)
		{
			if (set == null)
			{
				throw new ArgumentNullException(nameof(set));
			}

			return set.Add(item);
		}
	}
}
