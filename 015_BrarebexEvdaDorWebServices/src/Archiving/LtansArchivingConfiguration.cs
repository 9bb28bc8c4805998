/*
 * An enable flag plus an optional OdbcId, which is null when unset.
 */
namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public sealed class LtansArchivingConfiguration
    {
        public bool IsEnabled { get; set; }
        public int? OdbcId { get; set; }
    }
}
