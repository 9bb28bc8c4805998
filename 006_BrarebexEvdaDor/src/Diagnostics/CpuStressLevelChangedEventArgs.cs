using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The previous and the new stress level of a resource. The CPU reports it as it is; a drive
	/// adds its size and free space (<see cref="HddStressLevelChangedEventArgs"/>).
	/// </summary>
	public class CpuStressLevelChangedEventArgs : EventArgs
	{
		public CpuStressLevelChangedEventArgs(StressLevel oldStressLevel, StressLevel newStressLevel)
		{
			OldStressLevel = oldStressLevel;
			NewStressLevel = newStressLevel;
		}

		public StressLevel OldStressLevel { get; }

		public StressLevel NewStressLevel { get; }
	}
}
