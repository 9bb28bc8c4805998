using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for RedisServiceStatus.
    /// </summary>
    internal static class RedisServiceStatusEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this RedisServiceStatus? value)
        {
            // Null input returns null.
            return value == null ? null : ((RedisServiceStatus)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this RedisServiceStatus value)
        {
            // Four lifecycle states; these strings must match ParseRedisServiceStatus exactly or a
            // status is lost on a round trip.
            switch( value )
            {
                case RedisServiceStatus.Disabled:
                    return "disabled";
                case RedisServiceStatus.Initializing:
                    return "initializing";
                case RedisServiceStatus.Enabled:
                    return "enabled";
                case RedisServiceStatus.Disabling:
                    return "disabling";
            }
            // An unlisted numeric value serializes as null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static RedisServiceStatus? ParseRedisServiceStatus(this string value)
        {
            // Case-sensitive: "Enabled" does not match and yields null.
            switch (value)
            {
                case "disabled":
                    return RedisServiceStatus.Disabled;
                case "initializing":
                    return RedisServiceStatus.Initializing;
                case "enabled":
                    return RedisServiceStatus.Enabled;
                case "disabling":
                    return RedisServiceStatus.Disabling;
            }
            // Unknown or null text returns null, so callers cannot tell an absent status from an
            // unrecognized one.
            return null;
        }
    }
}
