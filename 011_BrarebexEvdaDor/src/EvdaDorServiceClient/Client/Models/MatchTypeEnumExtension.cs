using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for MatchType.
    /// </summary>
    internal static class MatchTypeEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this MatchType? value)
        {
            // Null input passes through as null.
            return value == null ? null : ((MatchType)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this MatchType value)
        {
            // Camel-case names such as "exactMatch" must stay identical to those in
            // ParseMatchType.
            switch( value )
            {
                case MatchType.ExactMatch:
                    return "exactMatch";
                case MatchType.StartsWith:
                    return "startsWith";
                case MatchType.EndsWith:
                    return "endsWith";
                case MatchType.Contains:
                    return "contains";
            }
            // Values outside the four members give null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static MatchType? ParseMatchType(this string value)
        {
            // Case-sensitive: "ExactMatch" or "exactmatch" do not match and give null.
            switch (value)
            {
                case "exactMatch":
                    return MatchType.ExactMatch;
                case "startsWith":
                    return MatchType.StartsWith;
                case "endsWith":
                    return MatchType.EndsWith;
                case "contains":
                    return MatchType.Contains;
            }
            // Unknown or null text yields null instead of throwing.
            return null;
        }
    }
}
