using System;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Tells which logs were disabled and the state of the drive that caused it.
	/// </summary>
	public class LogDisabledEventArgs : EventArgs
	{
		public LogDisabledEventArgs(DisabledLogTypes disabledLogTypes, string drive, long totalBytesOnDrive, long freeBytesOnDrive, StressLevel stressLevel)
		{
			DisabledLogTypes = disabledLogTypes;
			Drive = drive;
			TotalBytesOnDrive = totalBytesOnDrive;
			FreeBytesOnDrive = freeBytesOnDrive;
			StressLevel = stressLevel;
		}

		public DisabledLogTypes DisabledLogTypes { get; }

		public string Drive { get; }

		public long TotalBytesOnDrive { get; }

		public long FreeBytesOnDrive { get; }

		public StressLevel StressLevel { get; }
	}
}
