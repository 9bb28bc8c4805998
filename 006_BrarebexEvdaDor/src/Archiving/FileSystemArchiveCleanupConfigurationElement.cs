using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The settings of the task that deletes files of file system archives after their retention
	/// period, as set by <see cref="FileSystemArchiveProfileConfigurationElement.RetentionBehavior"/>.
	/// </summary>
	public sealed class FileSystemArchiveCleanupConfigurationElement : ConfigurationElement
	{
	}
}
