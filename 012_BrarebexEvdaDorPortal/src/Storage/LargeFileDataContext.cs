using System.Data.Entity;

namespace Brarebex.EvdaDor.Portal.Storage
{
    /// <summary>
    /// The tables of the large file storage: file metadata and the malware scan schedule.
    /// </summary>
    public class LargeFileDataContext : DbContext
    {
        public LargeFileDataContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public DbSet<LargeFileMetadata> Metadata { get; set; }

        public DbSet<AVScanSchedule> AVScanSchedules { get; set; }
    }
}
