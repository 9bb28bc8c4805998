using System;
using System.Diagnostics;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// 
	/// <summary>
	/// Defines a performance counter.
	/// </summary>
	/// <seealso cref="IPerformanceCounter" />
	/// <seealso cref="IDisposable" />
	internal sealed class SystemPerformanceCounter : IPerformanceCounter, IDisposable
	{
		/// <summary>
		/// Optional _Total counter that mirrors every change of the instance counter.
		/// </summary>
		private readonly PerformanceCounter _Counter;
		private readonly PerformanceCounter _GlobalCounter;
		/// <summary>
		/// Local copy of the value, used to compute the delta applied to the global counter in
		/// SetValue.
		/// </summary>
		private long _CurrentValue;
		private readonly bool _IsCachedEntry;

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemPerformanceCounter"/> with a global counter.
		/// </summary>
		/// <param name="counter">The local counter.</param>
		/// <param name="globalCounter">The global counter.</param>
		/// <param name="isCachedEntry">
		/// <c>true</c> if the performance counter is getting cached when resolved. That means disposing it prematurely
		/// will get it stay disposed and hence not usable anymore.
		/// </param>
		public SystemPerformanceCounter(PerformanceCounter counter, PerformanceCounter globalCounter, bool isCachedEntry = false)
		{
			_Counter = counter;
			_GlobalCounter = globalCounter;
			_IsCachedEntry = isCachedEntry;
			// Sets the instance to zero; the delta applied to _Total is zero, since _CurrentValue
			// starts at 0.
			SetValue(0);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemPerformanceCounter"/> without a global counter.
		/// </summary>
		/// <param name="counter">The counter.</param>
		/// <param name="isCachedEntry">
		/// <c>true</c> if the performance counter is getting cached when resolved. That means disposing it prematurely
		/// will get it stay disposed and hence not usable anymore.
		/// </param>
		public SystemPerformanceCounter(PerformanceCounter counter, bool isCachedEntry = false)
		{
			_Counter = counter;
			_IsCachedEntry = isCachedEntry;
			SetValue(0);
		}

		/// <summary>
		/// Resets the counter to the specified value.
		/// </summary>
		/// <param name="value">The new value of the counter.</param>
		public void SetValue(long value)
		{
			// Delta against the last known value keeps _Total consistent. Example: 5 to 2
			// subtracts 3 from _Total.
			long delta = value - _CurrentValue;
			_Counter.RawValue = value;
			_CurrentValue = value;
			_GlobalCounter?.IncrementBy(delta);
		}

		/// <summary>
		/// Deletes the performance counter in SystemPerformance.
		/// </summary>
		public void Delete()
		{
			// Removes the instance from Windows; the _Total counter is not adjusted.
			_Counter.RemoveInstance();
		}

		/// <summary>
		/// Increments this counter.
		/// </summary>
		public void Increment()
		{
			_Counter.Increment();
			_CurrentValue++;
			_GlobalCounter?.Increment();
		}

		/// <summary>
		/// Decrements this counter.
		/// </summary>
		public void Decrement()
		{
			_Counter.Decrement();
			_CurrentValue--;
			_GlobalCounter?.Decrement();
		}

		/// <summary>
		/// Increments a counter by a specific value.
		/// </summary>
		/// <param name="delta">The amount that the counter needs to be incremented by. The delta can be a negative or positive value.</param>
		public void IncrementBy(int delta)
		{
			_Counter.IncrementBy(delta);
			_CurrentValue += delta;
			_GlobalCounter?.IncrementBy(delta);
		}

		/// <summary>
		/// Runs application-defined tasks associated with freeing, releasing, 
		/// or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Cached counters are shared from the statistics cache and must stay usable after a
			// caller's Dispose.
			if (_IsCachedEntry)
			{
				return;
			}
			_Counter.Dispose();
			_GlobalCounter?.Dispose();
		}
	}
}
