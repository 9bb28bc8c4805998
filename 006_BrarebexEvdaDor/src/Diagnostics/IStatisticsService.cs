namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Global repository of statistic entries used to collect information about the running applications.
	/// </summary>
	public interface IStatisticsService
	{
		IMultiInstancePerformanceCounter<T> GetMultiInstanceCounter<T>(string id);

		void ResetTotalCounter(string id);

		IPerformanceCounter GetCounter(string id, string instance = null, bool intern = false);
	}
}
