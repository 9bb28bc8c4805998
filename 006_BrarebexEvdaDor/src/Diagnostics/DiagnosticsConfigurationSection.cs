using System;
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The diagnostics settings of a role: the debug log file, the trace categories written to it
	/// and the thresholds of the health monitoring.
	/// </summary>
	public class DiagnosticsConfigurationSection : ConfigurationSection
	{
		public const string ConfigurationSectionName = "brarebex.evdador.diagnostics";

		/// <summary>
		/// Gets or sets the full path of the debug log file. Empty means the default name in the
		/// temp folder.
		/// </summary>
		[ConfigurationProperty("logFile")]
		public string LogFile
		{
			get => (string)this["logFile"];
			set => this["logFile"] = value;
		}

		/// <summary>
		/// Gets or sets the time after which the debug log is to be switched off; null for never.
		/// </summary>
		[ConfigurationProperty("autoDisableTime")]
		[TypeConverter(typeof(NullableTypeConverter<DateTime>))]
		public DateTime? AutoDisableTime
		{
			get => (DateTime?)this["autoDisableTime"];
			set => this["autoDisableTime"] = value;
		}

		/// <summary>
		/// Gets or sets the size in bytes at which the debug log file is rolled over.
		/// </summary>
		[ConfigurationProperty("maxDebugLogSize", DefaultValue = 10L * 1024 * 1024)]
		public long MaxDebugLogSize
		{
			get => (long)this["maxDebugLogSize"];
			set => this["maxDebugLogSize"] = value;
		}

		/// <summary>
		/// Gets or sets whether the categories with a debug log also write to the trace output
		/// (the debugger).
		/// </summary>
		[ConfigurationProperty("isTraceOutputEnabled", DefaultValue = false)]
		public bool IsTraceOutputEnabled
		{
			get => (bool)this["isTraceOutputEnabled"];
			set => this["isTraceOutputEnabled"] = value;
		}

		/// <summary>
		/// Gets the trace categories, keyed by the name of their trace source.
		/// </summary>
		[ConfigurationProperty("logCategories")]
		public LogCategoryElementCollection LogCategories => (LogCategoryElementCollection)this["logCategories"];

		[ConfigurationProperty("healthMonitoring")]
		public HealthMonitoringConfigurationElement HealtMonitoring => (HealthMonitoringConfigurationElement)this["healthMonitoring"];

		/// <summary>
		/// Returns the stored section, or null if there is none.
		/// </summary>
		public static DiagnosticsConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			return configurationManager.GetSection<DiagnosticsConfigurationSection>(ConfigurationSectionName);
		}

		/// <summary>
		/// Adds a new section with the default values to the configuration and returns it.
		/// </summary>
		public static DiagnosticsConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			var result = new DiagnosticsConfigurationSection();

			configurationManager.CreateSection(ConfigurationSectionName, result);

			return result;
		}
	}

	/// <summary>
	/// The debug log setting of one trace category.
	/// </summary>
	public class LogCategoryElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the trace source of the category.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get => (string)this["name"];
			set => this["name"] = value;
		}

		[ConfigurationProperty("isDebugLogEnabled", DefaultValue = false)]
		public bool IsDebugLogEnabled
		{
			get => (bool)this["isDebugLogEnabled"];
			set => this["isDebugLogEnabled"] = value;
		}
	}

	/// <summary>
	/// The trace categories, keyed by the name of their trace source.
	/// </summary>
	[ConfigurationCollection(typeof(LogCategoryElement), AddItemName = "category")]
	public sealed class LogCategoryElementCollection : ConfigurationElementCollection<LogCategoryElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] LogCategoryElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}

	/// <summary>
	/// The thresholds at which the CPU and the drives count as stressed.
	/// </summary>
	public class HealthMonitoringConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("cpuThresholds")]
		public CpuTresholdsConfigurationElement CpuThresholds => (CpuTresholdsConfigurationElement)this["cpuThresholds"];

		[ConfigurationProperty("hddThresholds")]
		public HddThresholdsConfigurationElement HddThresholds => (HddThresholdsConfigurationElement)this["hddThresholds"];
	}

	/// <summary>
	/// The average CPU usage of the process, in percent of all cores, above which it counts as a
	/// warning or as critical.
	/// </summary>
	public class CpuTresholdsConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("warningLevel", DefaultValue = 70)]
		[IntegerValidator(MinValue = 0, MaxValue = 100)]
		public int WarningLevel
		{
			get => (int)this["warningLevel"];
			set => this["warningLevel"] = value;
		}

		[ConfigurationProperty("criticalLevel", DefaultValue = 90)]
		[IntegerValidator(MinValue = 0, MaxValue = 100)]
		public int CriticalLevel
		{
			get => (int)this["criticalLevel"];
			set => this["criticalLevel"] = value;
		}
	}

	/// <summary>
	/// The free space of a drive below which it counts as a warning or as critical. The limits in
	/// MB are long, so the monitor's conversion to bytes does not overflow above 2047 MB.
	/// </summary>
	public class HddThresholdsConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("criticalFreeSpaceMb", DefaultValue = 500L)]
		public long CriticalFreeSpaceMb
		{
			get => (long)this["criticalFreeSpaceMb"];
			set => this["criticalFreeSpaceMb"] = value;
		}

		[ConfigurationProperty("warningFreeSpaceMb", DefaultValue = 2048L)]
		public long WarningFreeSpaceMb
		{
			get => (long)this["warningFreeSpaceMb"];
			set => this["warningFreeSpaceMb"] = value;
		}

		[ConfigurationProperty("warningFreeSpacePercent", DefaultValue = 10)]
		[IntegerValidator(MinValue = 0, MaxValue = 100)]
		public int WarningFreeSpacePercent
		{
			get => (int)this["warningFreeSpacePercent"];
			set => this["warningFreeSpacePercent"] = value;
		}
	}
}
