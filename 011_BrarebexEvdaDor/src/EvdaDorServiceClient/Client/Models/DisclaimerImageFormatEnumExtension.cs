using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for DisclaimerImageFormat.
    /// </summary>
    internal static class DisclaimerImageFormatEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this DisclaimerImageFormat? value)
        {
            // Null input yields null, so a missing value stays missing when serialized.
            return value == null ? null : ((DisclaimerImageFormat)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this DisclaimerImageFormat value)
        {
            // Must stay the exact inverse of ParseDisclaimerImageFormat; a name changed in one
            // switch only breaks round trips.
            switch( value )
            {
                case DisclaimerImageFormat.Png:
                    return "png";
                case DisclaimerImageFormat.Jpeg:
                    return "jpeg";
                case DisclaimerImageFormat.Gif:
                    return "gif";
            }
            // Reached for any number not listed, for example a value cast from an int; the caller
            // gets null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static DisclaimerImageFormat? ParseDisclaimerImageFormat(this string value)
        {
            // Matching is ordinal and case-sensitive: "PNG" is not recognized and gives null.
            switch (value)
            {
                case "png":
                    return DisclaimerImageFormat.Png;
                case "jpeg":
                    return DisclaimerImageFormat.Jpeg;
                case "gif":
                    return DisclaimerImageFormat.Gif;
            }
            return null;
        }
    }
}
