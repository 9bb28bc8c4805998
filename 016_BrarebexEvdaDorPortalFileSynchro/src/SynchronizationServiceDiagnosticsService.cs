/*
 * Diagnostics service for file synchronization that differs from its base only by the log file
 * name it reports.
 */
using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    internal class SynchronizationServiceDiagnosticsService : DiagnosticsService
    {
        public SynchronizationServiceDiagnosticsService([NotNull] IConfigurationManager configurationManager) : base(configurationManager)
        { }

        public override string LogFileName => @"EvdaDor File Synchronization.log";
    }
}
