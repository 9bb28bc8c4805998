using JetBrains.Annotations;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Provides methods to manage the EvdaDor webservices
    /// provided by IIS.
    /// </summary>
    public class IisWebServiceManager : WebServicesConfigurator
    {
        /// <summary>
        /// Initializes a new <see cref="IisWebServiceManager"/>.
        /// </summary>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="diagnosticsService">The diagnostics service to use. Can be <c>null</c>.</param>
        public IisWebServiceManager(IConfigurationManager configurationManager, [CanBeNull] IDiagnosticsService diagnosticsService) : base(configurationManager, diagnosticsService, false)
        {
        }
    }
}
