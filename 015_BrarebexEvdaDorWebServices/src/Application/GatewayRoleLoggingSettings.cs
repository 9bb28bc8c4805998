/*
 * Logging settings with one extra string, DebugDropPath.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Application
{
    [Serializable]
    public sealed class GatewayRoleLoggingSettings : LoggingSettings
    {
        public string DebugDropPath { get; set; }
    }
}
