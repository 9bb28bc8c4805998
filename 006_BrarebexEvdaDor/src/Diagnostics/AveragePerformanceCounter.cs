using System.Diagnostics;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Represents a performance counter proxy for counter types
	/// that should have an average value. The default performance counter
	/// implementation only stores a raw value. The proxy begins to measure
	/// the average from the callers perspective.
	/// </summary>
	internal sealed class AveragePerformanceCounter : IPerformanceCounter
	{
		private readonly PerformanceCounter _Counter;
		private readonly bool _IsCachedEntry;
		private long _Value;
		private int _InstanceCount;
		private readonly object _ValueLock = new object();

		public AveragePerformanceCounter(PerformanceCounter counter, bool isCachedEntry = false)
		{
			_Counter = counter;
			_IsCachedEntry = isCachedEntry;
		}

		public void Increment()
		{
			// Only SetValue is supported on an averaging counter.
			throw new System.NotSupportedException();
		}

		public void Decrement()
		{
			throw new System.NotSupportedException();
		}

		public void IncrementBy(int value)
		{
			throw new System.NotSupportedException();
		}

		public void SetValue(long value)
		{
			lock (_ValueLock)
			{
				// This is a running mean over the first 50 values, then a moving average weighted
				// 1/50. Integer division truncates. For example, 10 then 20 gives 10, then 10 +
				// (20 - 10) / 2 = 15.
				if (_InstanceCount < 50)
				{
					_InstanceCount++;
				}

				_Value = _Value + (value - _Value) / _InstanceCount;
			}

			_Counter.RawValue = _Value;
		}

		public void Delete()
		{
			_Counter.RemoveInstance();
		}

		public void Dispose()
		{
			// A cached counter is shared, so it is not disposed here.
			if (_IsCachedEntry)
			{
				return;
			}
			_Counter.Dispose();
		}
	}
}
