namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// How heavily a resource of the system (the CPU, a drive) is used.
	/// </summary>
	public enum StressLevel
	{
		Unknown,
		Initializing,
		Optimal,
		Normal,
		Warning,
		Critical,
		RecordingFailed
	}
}
