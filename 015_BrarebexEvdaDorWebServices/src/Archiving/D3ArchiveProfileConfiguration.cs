/*
 * Profile type for D3 archives with no members beyond the complete profile.
 */
using Brarebex.EvdaDor.Archiving;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class D3ArchiveProfileConfiguration : CompleteArchiveProfileConfiguration
    {
    }
}
