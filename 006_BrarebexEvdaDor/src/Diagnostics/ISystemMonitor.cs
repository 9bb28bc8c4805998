using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Watches the CPU usage and the free space of drives.
	/// </summary>
	public interface ISystemMonitor
	{
		StressLevel CpuUtilization { get; }

		event EventHandler<HddStressLevelChangedEventArgs> HddStressLevelChanged;

		/// <summary>
		/// Adds the drive of the given path to the monitored drives.
		/// </summary>
		void MonitorDrive(string drive);
	}
}
