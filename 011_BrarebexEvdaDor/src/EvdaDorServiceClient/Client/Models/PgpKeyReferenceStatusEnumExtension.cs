using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for PgpKeyReferenceStatus.
    /// </summary>
    internal static class PgpKeyReferenceStatusEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this PgpKeyReferenceStatus? value)
        {
            // Null input returns null.
            return value == null ? null : ((PgpKeyReferenceStatus)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this PgpKeyReferenceStatus value)
        {
            // Camel-case texts such as "notFound" must be identical in ParsePgpKeyReferenceStatus.
            switch( value )
            {
                case PgpKeyReferenceStatus.None:
                    return "none";
                case PgpKeyReferenceStatus.Present:
                    return "present";
                case PgpKeyReferenceStatus.NotFound:
                    return "notFound";
                case PgpKeyReferenceStatus.NotLoaded:
                    return "notLoaded";
            }
            // Numbers outside the four members serialize as null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static PgpKeyReferenceStatus? ParsePgpKeyReferenceStatus(this string value)
        {
            // Ordinal, case-sensitive comparison; "NotLoaded" yields null.
            switch (value)
            {
                case "none":
                    return PgpKeyReferenceStatus.None;
                case "present":
                    return PgpKeyReferenceStatus.Present;
                case "notFound":
                    return PgpKeyReferenceStatus.NotFound;
                case "notLoaded":
                    return PgpKeyReferenceStatus.NotLoaded;
            }
            // Unknown or null text returns null, which differs from PgpKeyReferenceStatus.None.
            return null;
        }
    }
}
