using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Represents an issue when the CPU resource utilization exceeds certain thresholds.
	/// </summary>
	internal sealed class CpuThresholdCrossedIssue : IIssue
	{
		private readonly StressLevel _StressLevel;

		private readonly CpuTresholdsConfigurationElement _CpuThresholds;

		/// <summary>
		/// Initializes a new instance of the <see cref="CpuThresholdCrossedIssue" /> class.
		/// </summary>
		/// <param name="stressLevel">The stress level.</param>
		/// <param name="cpuThresholds">The CPU thresholds.</param>
		public CpuThresholdCrossedIssue(StressLevel stressLevel, CpuTresholdsConfigurationElement cpuThresholds)
		{
			_StressLevel = stressLevel;
			_CpuThresholds = cpuThresholds ?? throw new ArgumentNullException(nameof(cpuThresholds));
		}

		public Severity Severity => Severity.Settings;

		/// <summary>
		/// Gets the id of the issue.
		/// </summary>
		public string Id => "Diagnostics.CpuUsage";

		/// <summary>
		/// Gets the claim resource for the issue.
		/// </summary>
		public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";

		/// <summary>
		/// Formats the issue description.
		/// </summary>
		/// <param name="formatAction">The format action.</param>
		public void Format(FormatAction formatAction)
		{
			// Warning and Critical share one text and differ only in the threshold shown. Normal,
			// Unknown and any other level use the normal text.
			switch (_StressLevel)
			{
				case StressLevel.Warning:
					formatAction(Properties.Resources.CpuThresholdCrossedIssue_CriticalAndWarning, _CpuThresholds.WarningLevel);
					break;
				case StressLevel.Critical:
					formatAction(Properties.Resources.CpuThresholdCrossedIssue_CriticalAndWarning, _CpuThresholds.CriticalLevel);
					break;
				default:
					formatAction(Properties.Resources.CpuThresholdCrossedIssue_Normal);
					break;
			}
		}
	}
}
