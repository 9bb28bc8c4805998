/*
 * Abstract base holding category switches, a debug location and an optional auto-disable time. Its
 * KnownType attributes let data contract serializers accept either concrete subclass through this
 * base type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.WebServices.Application
{
    [Serializable]
    [KnownType(typeof(IntranetLoggingSettings))]
    [KnownType(typeof(GatewayRoleLoggingSettings))]
    public abstract class LoggingSettings
    {
        public IList<CategorySetting> Categories { get; set; }

        public string DebugLocation { get; set; }

        public DateTime? AutoDisableTime { get; set; }
    }
}
