/*
 * Complete profile for file-system archives. It adds a target folder, a retention behaviour and a
 * retention period counted in months.
 */
using Brarebex.EvdaDor.Archiving;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class FileSystemArchiveProfileConfiguration : CompleteArchiveProfileConfiguration
    {
        public string ArchiveFolder { get; set; }
        public RetentionBehavior RetentionBehavior { get; set; }
        public int RetentionPeriodInMonths { get; set; }
    }
}
