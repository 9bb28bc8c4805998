/*
 * Concrete logging settings type that adds no members to its base.
 */
using System;

namespace Brarebex.EvdaDor.WebServices.Application
{
    [Serializable]
    public sealed class IntranetLoggingSettings : LoggingSettings
    {
    }
}
