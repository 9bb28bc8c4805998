using System.Collections.Concurrent;
using System.Text;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// A <see cref="StringBuilder"/> that is taken from a shared pool and given back by
	/// <see cref="ToStringAndFree"/>, so frequently built strings do not allocate a new builder each time.
	/// </summary>
	public sealed class PooledStringBuilder
	{
		/// <summary>
		/// Builders that grew beyond this capacity are dropped instead of pooled, so one large text
		/// does not keep its memory alive.
		/// </summary>
		private const int MaxPooledCapacity = 64 * 1024;

		private const int MaxPoolSize = 32;

		private static readonly ConcurrentBag<PooledStringBuilder> _Pool = new ConcurrentBag<PooledStringBuilder>();

		private PooledStringBuilder()
		{
			Builder = new StringBuilder();
		}

		/// <summary>
		/// Gets the builder to append to. It must not be used after <see cref="ToStringAndFree"/>.
		/// </summary>
		public StringBuilder Builder { get; }

		/// <summary>
		/// Gets an empty builder from the pool, or a new one when the pool is empty.
		/// </summary>
		public static PooledStringBuilder GetInstance()
		{
			return _Pool.TryTake(out var instance) ? instance : new PooledStringBuilder();
		}

		/// <summary>
		/// Returns the built text and gives the builder back to the pool.
		/// </summary>
		public string ToStringAndFree()
		{
			string result = Builder.ToString();
			Free();
			return result;
		}

		private void Free()
		{
			if (Builder.Capacity > MaxPooledCapacity || _Pool.Count >= MaxPoolSize)
			{
				return;
			}

			Builder.Clear();
			_Pool.Add(this);
		}
	}
}
