using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Multiple performance counter of an identical type.
	/// </summary>
	/// <typeparam name="T">The discriminator of the counters.</typeparam>
    internal sealed class MultiInstancePerformanceCounter<T> : IMultiInstancePerformanceCounter<T>
	{
		private readonly string _Id;
		private readonly IStatisticsService _StatisticsService;

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiInstancePerformanceCounter{T}"/> class.
		/// </summary>
		/// <param name="id">The id of the entry within the ressource file.</param>
		/// <param name="statisticsService">The statistics service.</param>
		/// 
		/// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c> or empty.</exception>
		public MultiInstancePerformanceCounter(string id, IStatisticsService statisticsService)
		{
			// Rejects empty as well as null ids, although the exception type names only null.
			if (String.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

			_Id = id;
			_StatisticsService = statisticsService;
		}

		/// <summary>
		/// Gets the specified counter.
		/// </summary>
		/// <value>
		/// The performance instance counter to use.
		/// </value>
		public IPerformanceCounter this[T instance] => _StatisticsService.GetCounter(_Id, instance.ToString(), false);
	}
}
