/*
 * Contract for starting a service with a trace and a cancellation token that stops it.
 */
using System.Threading;

using AvTrace = InfiniTec.Diagnostics.Trace;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    internal interface IAntiVirusScanService
    {
        void Start(AvTrace trace, CancellationToken cancellationToken);
    }
}
