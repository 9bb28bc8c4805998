/*
 * Exposes one shared key-management trace, which Initialize registers under the Keymanagement
 * category with the given diagnostics service.
 */
using Brarebex.EvdaDor.Diagnostics;

using InfiniTec.Diagnostics;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    public static class KeyStore
    {
        internal static readonly Trace Trace = new Trace("Brarebex.EvdaDor.Security.Cryptography.KeyStore");

        public static void Initialize(IDiagnosticsService diagnosticsService)
        {
            diagnosticsService.RegisterTraceCategory("Keymanagement", Trace);
        }
    }
}
