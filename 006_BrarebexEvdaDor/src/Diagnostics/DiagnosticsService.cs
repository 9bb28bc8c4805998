using System;
using System.Diagnostics;
using System.IO;
using System.Net;

using InfiniTec.Diagnostics;
using Trace = InfiniTec.Diagnostics.Trace;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.Diagnostics;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The central asset to configure diagnosis.
	/// </summary>
	public class DiagnosticsService : IDiagnosticsService, IConnectionLog
	{
		private EventLog _ConnectionEventLog;
		private RollingFileTraceListener _DebugListener;
		private TraceListener _EventLogListener;
		private string _DefaultLogFileName;

		/// <summary>
		/// This listener passes all event types. It is attached to a category only while trace
		/// output is enabled.
		/// </summary>
		private readonly TraceListener _TraceListener = new DefaultTraceListener { Filter = new EventTypeFilter(SourceLevels.All) };

		/// <summary>
		/// Gets the trace instance.
		/// </summary>
		public Trace Trace { get; } = new Trace(typeof(DiagnosticsService).Namespace);

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagnosticsService"/> class.
		/// </summary>
		/// <param name="configurationManager">The configuration manager used to load and save the configuration.</param>
		public DiagnosticsService([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			// A new section is created when none is stored yet.
			Configuration = DiagnosticsConfigurationSection.Open(configurationManager) ?? DiagnosticsConfigurationSection.Create(configurationManager);

			TraceCategories = new CategoryCollection(Configuration);
			// Both events reconfigure the listeners. Categories configured before Initialize get
			// no event log or debug listener, because those are still null.
			TraceCategories.CategoryCreated += (sender, e) => ConfigureCategory(e.Category);

			TraceCategories.CategoryEnabledChanged += (sender, e) => ConfigureCategory(e.Category);

			System.Diagnostics.Trace.WriteLine("Initializing diagnostics service");
		}

		/// <summary>
		/// Initializes the service.
		/// </summary>
		/// <param name="defaultLog">The default eventLog.</param>
		/// <param name="defaultLogFileName">The default name for the log file.</param>
		/// <param name="connectionLog">If specified, the connections are logged into it.</param>
		public virtual void Initialize(EventLog defaultLog, string defaultLogFileName, EventLog connectionLog = null)
		{
			if (defaultLog == null)
			{
				throw new ArgumentNullException(nameof(defaultLog));
			}

			// This must be set before the debug listener is built, because LogFileName falls back
			// to it.
			_DefaultLogFileName = defaultLogFileName;

			_ConnectionEventLog = connectionLog;

			// The event log receives Information and more severe entries only.
			_EventLogListener = new EventLogTraceListener(defaultLog) { Filter = new EventTypeFilter(SourceLevels.Information) };

			_DebugListener = new RollingFileTraceListener(Path.Combine(LogPath, this.LogFileName))
			{
				MaxFileSize = Configuration.MaxDebugLogSize
			};

			TraceCategories.TryAdd("Diagnostic service", Trace.Source);
		}

		/// <summary>
		/// Logs a successful connection.
		/// </summary>
		/// <param name="endpoint">The endpoint.</param>
		public void LogSuccessfulConnection(IPEndPoint endpoint)
		{
			if (endpoint == null)
			{
				throw new ArgumentNullException(nameof(endpoint));
			}

			// Without a connection log passed to Initialize, both connection log methods throw.
			if (_ConnectionEventLog == null)
			{
				throw new NotSupportedException();
			}

			_ConnectionEventLog.WriteEntry(
				$"A connection from {endpoint} was accepted.",
				EventLogEntryType.SuccessAudit, 1);
		}

		/// <summary>
		/// Logs a refused connection.
		/// </summary>
		/// <param name="endpoint">The endpoint.</param>
		/// <param name="reason">The reason.</param>
		/// <param name="eventId">The event id, added to the base id of refused connections.</param>
		public void LogRefusedConnection(IPEndPoint endpoint, string reason, int eventId)
		{
			if (endpoint == null)
			{
				throw new ArgumentNullException(nameof(endpoint));
			}

			if (string.IsNullOrEmpty(reason))
			{
				throw new ArgumentNullException(nameof(reason));
			}

			if (_ConnectionEventLog == null)
			{
				throw new NotSupportedException();
			}

			string text = $"A connection from {endpoint} was refused.\r\n\r\nReason:\r\n{reason}";

			// Refusal ids are offset by one. For example, eventId 5 is written as 6.
			_ConnectionEventLog.WriteEntry(text, EventLogEntryType.FailureAudit, 1 + eventId);
		}

		/// <summary>
		/// Gets the current cpu stress level.
		/// </summary>
		public virtual StressLevel CpuUtilization => StressLevel.Unknown;

		/// <summary>
		/// Gets the configured log path.
		/// </summary>
		public string LogPath => string.IsNullOrEmpty(Configuration.LogFile) ? Path.GetTempPath() : Path.GetDirectoryName(Configuration.LogFile);

		/// <summary>
		/// Gets the configured autodisable time.
		/// </summary>
		public DateTime? AutoDisableTime => Configuration.AutoDisableTime;

		/// <summary>
		/// Gets the configured log file name.
		/// </summary>
		public virtual string LogFileName => string.IsNullOrEmpty(Configuration.LogFile) ? _DefaultLogFileName : Path.GetFileName(Configuration.LogFile);

		/// <summary>
		/// Notifies on changes in the configuration.
		/// </summary>
		public event EventHandler<LogDisabledEventArgs> LogDisabled;

		/// <summary>
		/// Sets the log path.
		/// </summary>
		/// <param name="value">The new value.</param>
		/// <param name="autoDisableTime">The new auto disable time</param>
		public void SetDebugLogPath(string value, DateTime? autoDisableTime)
		{
			if (string.IsNullOrEmpty(value))
			{
				// Clearing the file makes LogPath fall back to the temp folder and LogFileName to
				// the default name.
				Configuration.LogFile = null;
				_DebugListener.SetFileNameBase(null);
			}
			else
			{
				if (!Path.IsPathRooted(value))
				{
					throw new InvalidOperationException("Relative paths are not supported.");
				}

				// there is no use in implicitly creating directories
				if (!Directory.Exists(value))
				{
					throw new DirectoryNotFoundException("The directory " + value + " does not exist.");
				}

				// The auto-disable time is stored even when the path is unchanged.
				Configuration.AutoDisableTime = autoDisableTime;

				// LogFileName is read before LogFile changes, so the current file name moves into
				// the new directory.
				value = Path.Combine(value, LogFileName);

				if (value == Configuration.LogFile)
				{
					return;
				}

				Configuration.LogFile = value;

				MonitorFreeSpace(Path.GetDirectoryName(value));

				// The listener is null before Initialize. The configuration is still updated in
				// that case.
				_DebugListener?.SetFileNameBase(Path.Combine(LogPath, LogFileName));
			}
		}

		/// <summary>
		/// Returns the underlying configuration section.
		/// </summary>
		public DiagnosticsConfigurationSection Configuration { get; }

		/// <summary>
		/// Gets an enumerable set of diagnostic categories.
		/// </summary>
		public CategoryCollection TraceCategories { get; }

		/// <summary>
		/// Registers a trace category to make it accessible from the ui.
		/// </summary>
		/// <param name="name">The name of the category.</param>
		/// <param name="trace">Trace.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public void RegisterTraceCategory(string name, Trace trace)
		{
			if (trace == null)
			{
				throw new ArgumentNullException(nameof(trace));
			}

			TraceCategories.TryAdd(name, trace.Source);
		}

		/// <summary>
		/// Invoked when the HDD stress level has changed.
		/// </summary>
		protected void OnHddStressLevelChanged(object sender, HddStressLevelChangedEventArgs e)
		{
			// Acts only on a transition into Critical. Repeated Critical reports and other levels
			// are ignored.
			if (e.NewStressLevel != StressLevel.Critical || e.NewStressLevel == e.OldStressLevel)
			{
				return;
			}

			DisabledLogTypes disabledLogTypes = DisabledLogTypes.None;

			// disable message tracing, if the log drive is exceeded
			if (LogPath.StartsWith(e.Drive, StringComparison.OrdinalIgnoreCase))
			{
				// Every category is disabled. The TraceLog flag is set only if at least one
				// category was enabled.
				foreach (Category category in TraceCategories)
				{
					if (category.IsEnabled)
					{
						disabledLogTypes |= DisabledLogTypes.TraceLog;
					}

					category.Disable();
				}
			}

			// Subclasses may disable their own logs even when the log drive is not affected.
			disabledLogTypes |= DisableAdditionalLogs(e);

			if (disabledLogTypes != DisabledLogTypes.None)
			{
				// Subscribers are told only when something was actually disabled.
				LogDisabled?.Invoke(this, new LogDisabledEventArgs(disabledLogTypes, e.Drive, e.TotalBytesOnDrive, e.FreeBytesOnDrive, e.NewStressLevel));
			}
		}

		/// <summary>
		/// Disables Additional logs.
		/// </summary>
		/// <param name="eventArgs">The <see cref="HddStressLevelChangedEventArgs"/> instance containing the event data.</param>
		protected virtual DisabledLogTypes DisableAdditionalLogs(HddStressLevelChangedEventArgs eventArgs)
		{
			return DisabledLogTypes.None;
		}

		/// <summary>
		/// Registers the drive with the hard drive monitor, if it is not registered already.
		/// </summary>
		/// <param name="path">Path for which the free space should be monitored.</param>
		public virtual void MonitorFreeSpace(string path)
		{
		}

		private void ConfigureCategory(Category category)
		{
			TraceSource source = category.TraceSource;
			// The switch lets everything through; filtering happens in the attached listeners.
			source.Switch.Level = SourceLevels.All;

			if (_EventLogListener != null)
			{
				source.Listeners.EnsureTraceListener(_EventLogListener);
			}

			// The debug listener is attached only to categories whose debug log is enabled in the
			// configuration.
			if (_DebugListener != null && Configuration.LogCategories.TryGet(category.TraceSource.Name, out LogCategoryElement element)
										&& element.IsDebugLogEnabled)
			{
				source.Listeners.EnsureTraceListener(_DebugListener);

				if (Configuration.IsTraceOutputEnabled)
				{
					// Only add the Trace Output, when it is there
					if (_TraceListener != null)
					{
						source.Listeners.EnsureTraceListener(_TraceListener);
					}
				}
				else
				{
					// Removing the trace output
					source.Listeners.Remove(_TraceListener);
					// This removes the framework's default listener by its name.
					source.Listeners.Remove("Default");
				}

			}
			else
			{
				if (_DebugListener != null)
				{
					source.Listeners.Remove(_DebugListener);
				}

				// Without a debug log, trace output is removed as well, even if it is enabled.
				source.Listeners.Remove(_TraceListener);
				source.Listeners.Remove("Default");
			}
		}
	}
}
