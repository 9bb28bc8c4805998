/*
 * Converts UrlSafeguardCategory values to and from the exact strings used on the wire, with one
 * case for each of the four named members.
 */
using Newtonsoft.Json;
using Microsoft.Rest;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    internal static class UrlSafeguardCategoryEnumExtension
    {
        /// <summary>
        /// A null input yields null; otherwise the value is unwrapped and passed to the
        /// non-nullable overload.
        /// </summary>
        internal static string ToSerializedValue(this UrlSafeguardCategory? value)
        {
            return value == null ? null : ((UrlSafeguardCategory)value).ToSerializedValue();
        }

        internal static string ToSerializedValue(this UrlSafeguardCategory value)
        {
            switch( value )
            {
                case UrlSafeguardCategory.None:
                    return "None";
                case UrlSafeguardCategory.Spam:
                    return "Spam";
                case UrlSafeguardCategory.PhishingOrFraud:
                    return "PhishingOrFraud";
                case UrlSafeguardCategory.Malware:
                    return "Malware";
            }
            // Reached only for a value outside the four named members, such as an arbitrary
            // integer cast to the enum, which yields null.
            return null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "spam" or " Spam" returns null rather than a
        /// category.
        /// </summary>
        internal static UrlSafeguardCategory? ParseUrlSafeguardCategory(this string value)
        {
            switch( value )
            {
                case "None":
                    return UrlSafeguardCategory.None;
                case "Spam":
                    return UrlSafeguardCategory.Spam;
                case "PhishingOrFraud":
                    return UrlSafeguardCategory.PhishingOrFraud;
                case "Malware":
                    return UrlSafeguardCategory.Malware;
            }
            return null;
        }
    }
}
