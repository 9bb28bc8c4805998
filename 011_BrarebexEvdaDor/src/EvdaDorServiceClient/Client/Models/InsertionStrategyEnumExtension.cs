using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for InsertionStrategy.
    /// </summary>
    internal static class InsertionStrategyEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this InsertionStrategy? value)
        {
            // Null input gives null instead of throwing.
            return value == null ? null : ((InsertionStrategy)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this InsertionStrategy value)
        {
            // Text must match ParseInsertionStrategy exactly; "beforePreviousAnswers" is camel
            // case.
            switch( value )
            {
                case InsertionStrategy.Top:
                    return "top";
                case InsertionStrategy.Bottom:
                    return "bottom";
                case InsertionStrategy.BeforePreviousAnswers:
                    return "beforePreviousAnswers";
            }
            // Any unlisted numeric value maps to null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static InsertionStrategy? ParseInsertionStrategy(this string value)
        {
            // Case-sensitive; "Top" or "BeforePreviousAnswers" yield null.
            switch (value)
            {
                case "top":
                    return InsertionStrategy.Top;
                case "bottom":
                    return InsertionStrategy.Bottom;
                case "beforePreviousAnswers":
                    return InsertionStrategy.BeforePreviousAnswers;
            }
            // Unknown, empty or null text gives null rather than an exception.
            return null;
        }
    }
}
