/*
 * Connection settings for a D3 archive, adding only a path.
 */
namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class D3ArchiveConnectionConfiguration : ArchiveConnectionConfiguration
    {
        public string Path { get; set; }
    }
}
