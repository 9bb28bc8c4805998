using System;
using System.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.Diagnostics;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The central asset to configure diagnosis.
	/// </summary>
	public class DiagnosticsServiceWithSystemMonitor : DiagnosticsService
	{
		/// <summary>
		/// Resolved lazily, so the monitor is created only when the CPU level is read, a drive is
		/// monitored or Initialize runs.
		/// </summary>
		private readonly Lazy<ISystemMonitor> _SystemMonitor;

		/// <summary>
		/// Gets the current cpu stress level.
		/// </summary>
		public override StressLevel CpuUtilization => _SystemMonitor.Value.CpuUtilization;

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticsServiceWithSystemMonitor"/> class.
		/// </summary>
		/// <param name="configurationManager">The configuration manager used to load and save the configuration.</param>
		/// <param name="systemMonitor">The system monitor.</param>
		public DiagnosticsServiceWithSystemMonitor([NotNull] IConfigurationManager configurationManager,
			[NotNull] Lazy<ISystemMonitor> systemMonitor)
			: base(configurationManager)
		{
			_SystemMonitor = systemMonitor ?? throw new ArgumentNullException(nameof(systemMonitor));
		}

		/// <summary>
		/// Initializes the service.
		/// </summary>
		/// <param name="defaultLog">The default eventLog.</param>
		/// <param name="defaultLogFileName">The default name for the log file.</param>
		/// <param name="connectionLog">If specified, the connections are logged into it.</param>
		public override void Initialize(EventLog defaultLog, string defaultLogFileName, EventLog connectionLog = null)
		{
			// The base call must come first. It sets up the listeners and the log file, and
			// LogPath depends on the configuration it reads.
			base.Initialize(defaultLog, defaultLogFileName, connectionLog);

			if (LogPath.IsNotNullOrEmpty())
			{
				// The drive holding the debug log is registered so that disk pressure on it can
				// disable tracing.
				MonitorFreeSpace(LogPath);
			}

			// This wires disk-pressure handling from the base class. Calling Initialize twice
			// subscribes the handler twice.
			_SystemMonitor.Value.HddStressLevelChanged += OnHddStressLevelChanged;
		}

		/// <summary>
		/// Registers the drive with the hard drive monitor, if it is not registered already.
		/// </summary>
		/// <param name="path">Path for which the free space should be monitored.</param>
		public override void MonitorFreeSpace(string path)
		{
			_SystemMonitor.Value.MonitorDrive(path);
		}
	}
}
