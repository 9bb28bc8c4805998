/*
 * Flags that choose which pending requests to remove, where Completed | Failed equals 3.
 */
using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Flags]
    public enum PendingRequestRemovalOptions
    {
        None = 0,
        Completed = 1,
        Failed = 2
    }
}
