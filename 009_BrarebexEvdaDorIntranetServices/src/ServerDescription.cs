/*
 * Describes a machine by name and whether the intranet role is installed on it.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    public sealed class ServerDescription
    {
        public string MachineName { get; set; }

        public bool IsIntranetRoleInstalled { get; set; }
    }
}
