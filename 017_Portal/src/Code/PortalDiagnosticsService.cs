using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;

namespace Portal.Code
{
    /// <summary>
    /// The diagnostics of the web portal, configured in its WebPortal.config.
    /// </summary>
    [UsedImplicitly]
    internal sealed class PortalDiagnosticsService : DiagnosticsService
    {
        public PortalDiagnosticsService([NotNull] IConfigurationManager configurationManager) : base(configurationManager)
        {
        }

    }
}
