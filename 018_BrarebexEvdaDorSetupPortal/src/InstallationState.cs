/*
 * Lists the installation lifecycle states, from pending reboot and detection through applying to
 * applied, failed, newer or older.
 */
using System.Windows.Media.Effects;

namespace Brarebex.EvdaDor.Setup.Portal
{
    public enum InstallationState
    {
        RebootPending,
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        Applying,
        Applied,
        Failed,
        DetectedNewer,
        DetectedOlder
    }
}
