using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for PgpKeyType.
    /// </summary>
    internal static class PgpKeyTypeEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this PgpKeyType? value)
        {
            // Null input returns null.
            return value == null ? null : ((PgpKeyType)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this PgpKeyType value)
        {
            // Lower-case names that must equal those in ParsePgpKeyType.
            switch( value )
            {
                case PgpKeyType.None:
                    return "none";
                case PgpKeyType.Public:
                    return "public";
                case PgpKeyType.Private:
                    return "private";
            }
            // Unlisted numeric values give null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static PgpKeyType? ParsePgpKeyType(this string value)
        {
            // Case-sensitive: "Public" yields null.
            switch (value)
            {
                case "none":
                    return PgpKeyType.None;
                case "public":
                    return PgpKeyType.Public;
                case "private":
                    return PgpKeyType.Private;
            }
            // Unknown or null text returns null, which differs from PgpKeyType.None.
            return null;
        }
    }
}
