/*
 * Connection settings for a file-system archive, adding only a path.
 */
namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class FileSystemArchiveConfiguration : ArchiveConnectionConfiguration
    {
        public string Path { get; set; }
    }
}
