using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using InfiniTec.Diagnostics;
using Trace = InfiniTec.Diagnostics.Trace;
using InfiniTec.Threading;
using JetBrains.Annotations;
using Brarebex.EvdaDor.IntranetServices;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The SystemMonitor class monitors the system stress.
	/// </summary>
	[Localizable(false)]
	public abstract class SystemMonitor : ISystemMonitor
	{
		/// <summary>
		/// Index-based lookup makes the category and counter names work on localized Windows
		/// installations.
		/// </summary>
		private const int ProcessPerformanceCounterCategoryIndex = 230;
		private const int ProcessorTimePerformanceCounteIndex = 6;
		private const uint PDH_MORE_DATA = 0x800007D2;
		private const uint ERROR_SUCCESS = 0;
		private const int MB_IN_BYTES = 1048576;
		/// <summary>
		/// Percentage points subtracted from thresholds while in Warning or Critical, so the level
		/// only drops back after a clear fall.
		/// </summary>
		private const int Hysteresis = 10;

		private readonly int _ProcessorCount;

		private float _AverageProcessUsage;

		[DllImport("Pdh.dll", EntryPoint = "PdhLookupPerfNameByIndex")]
		private static extern UInt32 PdhLookupPerfNameByIndex(string szMachineName, int dwNameIndex, StringBuilder szNameBuffer, ref int pcchNameBufferSize);
		private readonly Lazy<PerformanceCounter> _EvdaDorCounter;
		private DiagnosticsConfigurationSection _Configuration;

		protected Trace Trace;

		private bool _PerformanceCounterAccessErrorMessageEmitted;

		/// <summary>
		/// Sends a notification to the administrators about a changed stress level.
		/// </summary>
		/// <param name="args">The event data of the changed stress level.</param>
		protected abstract void SendAdministrativeNotification(CpuStressLevelChangedEventArgs args);

		/// <summary>
		/// Occurs when the harddisk stress level has changed.
		/// </summary>
		public event EventHandler<HddStressLevelChangedEventArgs> HddStressLevelChanged;

		/// <summary>
		/// Occurs when the CPU stress level has changed.
		/// </summary>
		public event EventHandler<CpuStressLevelChangedEventArgs> CpuStressLevelChanged;

		private static string GetLocalizedPerformanceCounterName(int index)
		{
			// Starts with zero capacity so the first call reports the required size via
			// PDH_MORE_DATA.
			StringBuilder sb = new StringBuilder(0);
			int size = sb.Capacity;

			// Fragen Sie zuerst ab, wie viel Platz Sie bentigen:
			uint result = PdhLookupPerfNameByIndex(null, index, sb, ref size);
			if (result == PDH_MORE_DATA)
			{
				sb.Capacity = size;
				result = PdhLookupPerfNameByIndex(null, index, sb, ref size);
			}

			ThrowExceptionForError(result);

			return sb.ToString();
		}

		private static void ThrowExceptionForError(UInt32 result)
		{
			if (result == ERROR_SUCCESS)
			{
				return;
			}

			throw new Win32Exception((int)result);
		}

		private readonly ConcurrentDictionary<string, StressLevel> _DrivesToMonitor = new ConcurrentDictionary<string, StressLevel>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemMonitor"/> class.
		/// </summary>
		/// <param name="issueService">The issue service that is used as a store for already reported issues.</param>
		/// <exception cref="ArgumentNullException"><paramref name="issueService"/> is <c>null</c>.</exception>
		protected SystemMonitor([NotNull] IIssueService issueService)
		{
			if (issueService == null)
			{
				throw new ArgumentNullException(nameof(issueService));
			}

			string processName = Process.GetCurrentProcess().ProcessName;

			_ProcessorCount = Environment.ProcessorCount;
			CpuUtilization = StressLevel.Optimal;

			try
			{
				string categoryName = GetLocalizedPerformanceCounterName(ProcessPerformanceCounterCategoryIndex);
				string totalProcessUsage = GetLocalizedPerformanceCounterName(ProcessorTimePerformanceCounteIndex);

				// Lazy defers opening the counter until the first update; if name lookup fails the
				// field stays null and CPU monitoring is skipped.
				_EvdaDorCounter = new Lazy<PerformanceCounter>(() => new PerformanceCounter(categoryName, totalProcessUsage, processName, true));
			}
			catch (Exception)
			{
				// no-op. If the performance counter cannot be found, of there is no permission to query the data, don't use them.
				// In this case the global monitoring of the CPU is not possible.
			}

			// Optimal resolves the issue; every other level, including RecordingFailed, reports it
			// as pending.
			HddStressLevelChanged += (sender, args) =>
			{
				HddThresholdCrossedIssue issue = new HddThresholdCrossedIssue(args.Drive, args.NewStressLevel);
				issueService.ReportIssue(issue, args.NewStressLevel == StressLevel.Optimal ? IssueStatus.Resolved : IssueStatus.Pending);
				SendAdministrativeNotification(args);
			};
			CpuStressLevelChanged += (sender, args) =>
			{
				// Depends on Initialize having set _Configuration before the first level change.
				CpuThresholdCrossedIssue issue = new CpuThresholdCrossedIssue(args.NewStressLevel, _Configuration.HealtMonitoring.CpuThresholds);
				issueService.ReportIssue(issue, args.NewStressLevel == StressLevel.Optimal ? IssueStatus.Resolved : IssueStatus.Pending);
				SendAdministrativeNotification(args);
			};

			// First run after 30 seconds, then every 15 seconds.
			Dispatcher.RegisterRecurringCallback(TimeSpan.FromSeconds(15), UpdateStatistics, TimeSpan.FromSeconds(30));
		}

		/// <summary>
		/// Gets the CPU utilization.
		/// </summary>
		/// <value>
		/// The CPU utilization.
		/// </value>
		public StressLevel CpuUtilization { get; private set; }

		/// <summary>
		/// Initializes the specified diagnostics service.
		/// </summary>
		/// <param name="diagnosticsService">The diagnostics service.</param>
		public virtual void Initialize([NotNull] IDiagnosticsService diagnosticsService)
		{
			if (diagnosticsService == null)
			{
				throw new ArgumentNullException(nameof(diagnosticsService));
			}

			Trace = diagnosticsService.Trace;

			_Configuration = diagnosticsService.Configuration;
		}

		/// <summary>
		/// Needed for interface implementation
		/// </summary>
		/// <param name="drive">The drive to monitor.</param>
		/// <exception cref="ArgumentNullException"><paramref name="drive"/> is <c>null</c> or empty.</exception>
		/// <exception cref="InvalidOperationException">The path in <paramref name="drive"/> is not fully qualified.</exception>
		public void MonitorDrive(string drive)
		{
			if (String.IsNullOrEmpty(drive))
			{
				throw new ArgumentNullException(nameof(drive));
			}

			int pos = drive.IndexOf(Path.VolumeSeparatorChar);

			if (pos == -1)
			{
				throw new InvalidOperationException("The path '" + drive + "' is not be fully qualified.");
			}

			// Keeps only the volume up to the separator, so "C:\data" and "c:" monitor the same
			// drive.
			drive = drive.Substring(0, pos + 1);

			// New drives start as Initializing, so the first update always raises a change event.
			_DrivesToMonitor.TryAdd(drive, StressLevel.Initializing);
		}

		private bool UpdateStatistics()
		{
			try
			{
				UpdateCpuStatistics();
				UpdateHddStatistics();
			}
			catch (NotInitializedException)
			{
			    Trace.Verbose("The replication system has not yet beed initialized. Trying again later.");
			}
			catch (NoGatewayRoleConnectionDefinedException)
			{
			    Trace.Verbose("No Gateway Role is connected to this Intranet Role yet. Trying again later.");
			}
			catch (Exception ex)
			{
				Trace.ExceptionAsWarning(1556, ex, "Failed to update health statistics. Error: {0}", ex);
			}

			// Always true so the recurring update keeps running after failures.
			return true;
		}

		private void UpdateHddStatistics()
		{
			foreach (var driveBeingMonitored in _DrivesToMonitor)
			{
				// A drive that cannot be read reports RecordingFailed with -1 for both sizes.
				var (newStressLevel, totalSize, freeSpace) = GetHddUsageState(driveBeingMonitored.Key);
				if (driveBeingMonitored.Value != newStressLevel)
				{
					// The event below passes driveBeingMonitored.Value, the level read at the
					// start of enumeration, as the previous level.
					_DrivesToMonitor.AddOrUpdate(driveBeingMonitored.Key, newStressLevel,
						(s, existing) => newStressLevel);

					HddStressLevelChanged?.Invoke(this, new HddStressLevelChangedEventArgs(driveBeingMonitored.Key, totalSize, freeSpace, driveBeingMonitored.Value, newStressLevel));
				}
			}
		}

		private (StressLevel, long totalSize, long freeSpace) GetHddUsageState(string driveLetter)
		{
			try
			{
				DriveInfo fullSearchIndexDrive = new DriveInfo(driveLetter);
				long freeSpace = fullSearchIndexDrive.TotalFreeSpace;
				long totalSize = fullSearchIndexDrive.TotalSize;

				if (freeSpace < _Configuration.HealtMonitoring.HddThresholds.CriticalFreeSpaceMb * MB_IN_BYTES)
				{
					return (StressLevel.Critical, totalSize, freeSpace);
				}

				// Warning when either the absolute or relative limit is crossed. Example: 100 GB
				// disk, 10 percent limit, 8 GB free gives Warning.
				if (freeSpace < _Configuration.HealtMonitoring.HddThresholds.WarningFreeSpaceMb * MB_IN_BYTES
				   || (double)freeSpace / totalSize < _Configuration.HealtMonitoring.HddThresholds.WarningFreeSpacePercent / 100.0)
				{
					return (StressLevel.Warning, totalSize, freeSpace);
				}

				return (StressLevel.Optimal, totalSize, freeSpace);
			}
			catch (Exception)
			{
				return (StressLevel.RecordingFailed, -1, -1);
			}
		}

		private void UpdateCpuStatistics()
		{
			if (_EvdaDorCounter == null)
			{
				return;
			}

			float cpuUsage = 0;

			try
			{
				// Process processor time spans all cores, so it is divided by core count to get a
				// 0-100 range.
				cpuUsage = _EvdaDorCounter.Value.NextValue() / _ProcessorCount;
			}
			catch (Exception ex)
			{
				EmitPerformanceCounterAccessErrorMessage(ex);
				// We will anyway enter an optimal situation below because cpu usage is 0
			}

			// Exponential smoothing with weight 1/5. Example: average 50, sample 100 gives 60.
			float newAverage = _AverageProcessUsage + (cpuUsage - _AverageProcessUsage) / 5f;
			_AverageProcessUsage = newAverage;

			StressLevel previousLevel = CpuUtilization;
			StressLevel newLevel = GetStressLevel(previousLevel, newAverage);

			// A change is applied only when the level differs and is not RecordingFailed.
			if (newLevel != previousLevel && newLevel != StressLevel.RecordingFailed)
			{
				CpuUtilization = newLevel;
				CpuStressLevelChanged?.Invoke(this, new CpuStressLevelChangedEventArgs(previousLevel, newLevel));
			}
		}

		private void EmitPerformanceCounterAccessErrorMessage(Exception exception)
		{
			// Warns once per instance to avoid flooding the log every 15 seconds.
			if (_PerformanceCounterAccessErrorMessageEmitted)
				return;

			_PerformanceCounterAccessErrorMessageEmitted = true;

			Trace.Warning(15009, "The performance counter of the processor usage could not be read. " +
				"They might be corrupted. CPU monitoring has been disabled and no mail throttling will occur if the system is under stress. " +
				"The error reported from Windows is: {0}",
				exception.Message);
		}

		/// <summary>
		/// Example with warning 70 and critical 90: from Critical, 85 stays Warning rather than
		/// Critical only above 80, and only below 60 is Optimal.
		/// </summary>
		private StressLevel GetStressLevel(StressLevel level, float average)
		{
			int warningLevel = _Configuration.HealtMonitoring.CpuThresholds.WarningLevel;
			int criticalLevel = _Configuration.HealtMonitoring.CpuThresholds.CriticalLevel;

			switch (level)
			{
				case StressLevel.Warning:
					warningLevel -= Hysteresis;
					break;
				case StressLevel.Critical:
					warningLevel -= Hysteresis;
					criticalLevel -= Hysteresis;
					break;
			}

			if (average < warningLevel) { return StressLevel.Optimal; }
			// Exactly at the critical level still counts as Warning.
			if (average > criticalLevel) { return StressLevel.Critical; }

			return StressLevel.Warning;
		}
	}
}
