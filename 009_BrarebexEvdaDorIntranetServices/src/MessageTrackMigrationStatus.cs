/*
 * Status values of a message tracking migration, with None as 0, followed by DatabaseFound,
 * Running and Failed.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    public enum MessageTrackMigrationStatus
    {
        None = 0,
        DatabaseFound,
        Running,
        Failed
    }
}
