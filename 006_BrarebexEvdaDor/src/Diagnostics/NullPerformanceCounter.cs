namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// A counter that records nothing, handed out when the counter is not configured or does not
	/// exist on the system.
	/// </summary>
	internal sealed class NullPerformanceCounter : IPerformanceCounter
	{
		public static readonly NullPerformanceCounter Instance = new NullPerformanceCounter();

		private NullPerformanceCounter()
		{
		}

		public void Increment()
		{
		}

		public void Decrement()
		{
		}

		public void IncrementBy(int value)
		{
		}

		public void SetValue(long value)
		{
		}

		public void Delete()
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Hands out the <see cref="NullPerformanceCounter"/> for every instance.
	/// </summary>
	internal sealed class NullMultiPerformanceCounter<T> : IMultiInstancePerformanceCounter<T>
	{
		public IPerformanceCounter this[T instance] => NullPerformanceCounter.Instance;
	}
}
