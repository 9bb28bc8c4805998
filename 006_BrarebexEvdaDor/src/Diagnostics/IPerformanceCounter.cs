using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// A performance counter the services write to.
	/// </summary>
	public interface IPerformanceCounter : IDisposable
	{
		void Increment();

		void Decrement();

		void IncrementBy(int value);

		void SetValue(long value);

		/// <summary>
		/// Removes the instance of the counter.
		/// </summary>
		void Delete();
	}

	/// <summary>
	/// Performance counters of one type, one per instance.
	/// </summary>
	/// <typeparam name="T">The discriminator of the counters.</typeparam>
	public interface IMultiInstancePerformanceCounter<in T>
	{
		IPerformanceCounter this[T instance] { get; }
	}
}
