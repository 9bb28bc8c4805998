using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// An archive profile of a file system archive: the folder it writes to and how long the
	/// files are kept.
	/// </summary>
	public sealed class FileSystemArchiveProfileConfigurationElement : CompleteArchiveProfileConfigurationElement
	{
		/// <summary>
		/// Gets or sets the folder, below the path of the connection, the e-mails are written to.
		/// </summary>
		[ConfigurationProperty("archiveFolder")]
		public string ArchiveFolder
		{
			get { return (string)this["archiveFolder"]; }
			set { this["archiveFolder"] = value; }
		}

		/// <summary>
		/// Gets or sets whether archived files are deleted after the retention period.
		/// </summary>
		[ConfigurationProperty("retentionBehavior", DefaultValue = RetentionBehavior.KeepForever)]
		public RetentionBehavior RetentionBehavior
		{
			get { return (RetentionBehavior)this["retentionBehavior"]; }
			set { this["retentionBehavior"] = value; }
		}

		/// <summary>
		/// Gets or sets the retention period in months.
		/// </summary>
		[ConfigurationProperty("retentionPeriodInMonths", DefaultValue = 0)]
		[IntegerValidator(MinValue = 0)]
		public int RetentionPeriodInMonths
		{
			get { return (int)this["retentionPeriodInMonths"]; }
			set { this["retentionPeriodInMonths"] = value; }
		}
	}
}
