using System.IO;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Represents an issue when the free space on the disk exceeds certain thresholds.
	/// </summary>
	internal sealed class HddThresholdCrossedIssue : IIssue
	{
		private readonly string _DriveLetter;

		private const string IssueId = "Diagnostics.HardDrive.";

		private readonly StressLevel _StressLevel;

		/// <summary>
		/// Initializes a new instance of the <see cref="HddThresholdCrossedIssue"/> class.
		/// </summary>
		/// <param name="driveLetter">The drive letter.</param>
		/// <param name="stressLevel">The currently reported stress level.</param>
		public HddThresholdCrossedIssue(string driveLetter, StressLevel stressLevel)
		{
			// The drive letter is appended to the issue id, so each drive gets its own issue.
			_DriveLetter = driveLetter;
			_StressLevel = stressLevel;
		}

		public Severity Severity => Severity.Settings;

		/// <summary>
		/// Gets the id of the issue.
		/// </summary>
		public string Id => IssueId + _DriveLetter;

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
			// The drive is queried at format time, so the text shows the current free space, not
			// the space when the issue was raised.
			DriveInfo driveInfo = new DriveInfo(_DriveLetter);
			// Free space in whole megabytes, truncated. For example, 1,610,612,736 bytes gives
			// 1536.
			long driveSizeInMb = driveInfo.TotalFreeSpace / 1024 / 1024;

			// Unknown and any other level format nothing.
			switch (_StressLevel)
			{
				case StressLevel.Critical:
					formatAction(Brarebex.EvdaDor.Properties.Resources.HddThresholdCrossedIssue_Critical, driveInfo, driveSizeInMb);
					break;
				case StressLevel.Warning:
					formatAction(Brarebex.EvdaDor.Properties.Resources.HddThresholdCrossedIssue_Warning, driveInfo, driveSizeInMb);
					break;
				case StressLevel.Normal:
					formatAction(Brarebex.EvdaDor.Properties.Resources.HddThresholdCrossedIssue_Normal, driveInfo);
					break;
			}
		}
	}
}
