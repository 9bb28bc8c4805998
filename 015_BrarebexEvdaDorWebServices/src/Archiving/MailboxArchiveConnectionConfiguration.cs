/*
 * Connection settings for a mailbox archive that add no members to the base.
 */
namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class MailboxArchiveConnectionConfiguration : ArchiveConnectionConfiguration
    {
    }
}
