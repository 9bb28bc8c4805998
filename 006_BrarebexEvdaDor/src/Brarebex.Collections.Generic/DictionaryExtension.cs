using System;
using System.Collections.Generic;

namespace Brarebex.Collections.Generic
{
	/// <summary>
	/// Extension methods for <see cref="IDictionary{TKey,TValue}"/>.
	/// </summary>
	public static class DictionaryExtension
	{
		/// <summary>
		/// Gets the value stored under <paramref name="key"/>, or <paramref name="defaultValue"/> if the key is missing.
		/// </summary>
		public static TValue SafeGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException(nameof(dictionary));
			}

			return key != null && dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
		}

		/// <summary>
		/// Gets the value stored under <paramref name="key"/>; a missing one is made by <paramref name="valueFactory"/> and stored first.
		/// </summary>
		public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
		{
			if (!dictionary.TryGetValue(key, out TValue value))
			{
				value = valueFactory(key);
				dictionary.Add(key, value);
			}

			return value;
		}
	}
}
