namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The changed stress level of a drive, with its size and free space in bytes (-1 when the
	/// drive could not be read).
	/// </summary>
	public class HddStressLevelChangedEventArgs : CpuStressLevelChangedEventArgs
	{
		public HddStressLevelChangedEventArgs(string drive, long totalBytesOnDrive, long freeBytesOnDrive, StressLevel oldStressLevel, StressLevel newStressLevel)
			: base(oldStressLevel, newStressLevel)
		{
			Drive = drive;
			TotalBytesOnDrive = totalBytesOnDrive;
			FreeBytesOnDrive = freeBytesOnDrive;
		}

		/// <summary>
		/// Gets the drive, up to and including the volume separator, for example "C:".
		/// </summary>
		public string Drive { get; }

		public long TotalBytesOnDrive { get; }

		public long FreeBytesOnDrive { get; }
	}
}
