using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for MatchTarget.
    /// </summary>
    internal static class MatchTargetEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this MatchTarget? value)
        {
            // Null input passes through as null.
            return value == null ? null : ((MatchTarget)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this MatchTarget value)
        {
            // Four targets; this switch and ParseMatchTarget must list the same strings.
            switch( value )
            {
                case MatchTarget.Subject:
                    return "subject";
                case MatchTarget.Sender:
                    return "sender";
                case MatchTarget.Recipient:
                    return "recipient";
                case MatchTarget.Body:
                    return "body";
            }
            // A numeric value outside the four members serializes as null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static MatchTarget? ParseMatchTarget(this string value)
        {
            // Exact, case-sensitive comparison; "Subject" is not matched.
            switch (value)
            {
                case "subject":
                    return MatchTarget.Subject;
                case "sender":
                    return MatchTarget.Sender;
                case "recipient":
                    return MatchTarget.Recipient;
                case "body":
                    return MatchTarget.Body;
            }
            // Unknown or null text yields null, so callers must handle a missing target.
            return null;
        }
    }
}
