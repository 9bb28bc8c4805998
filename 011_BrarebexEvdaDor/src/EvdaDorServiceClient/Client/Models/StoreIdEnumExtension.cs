/*
 * Converts StoreId values to camelCase strings and back. The nullable overload unwraps and
 * delegates to the non-nullable switch, and ParseStoreId mirrors that switch, so all seven named
 * members round-trip: StoreId.TrustedPeople becomes "trustedPeople", which parses back to
 * StoreId.TrustedPeople.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for StoreId.
    /// </summary>
    internal static class StoreIdEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this StoreId? value)
        {
            // The cast selects the non-nullable overload; without it the call would resolve back
            // to this method.
            return value == null ? null : ((StoreId)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this StoreId value)
        {
            switch( value )
            {
                case StoreId.None:
                    return "none";
                case StoreId.My:
                    return "my";
                case StoreId.TrustedPeople:
                    return "trustedPeople";
                case StoreId.Intermediate:
                    return "intermediate";
                case StoreId.Root:
                    return "root";
                case StoreId.PrivateMailCertificates:
                    return "privateMailCertificates";
                case StoreId.Quarantined:
                    return "quarantined";
            }
            // Any StoreId value without a case, such as a number cast to the enum, serializes to
            // null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static StoreId? ParseStoreId(this string value)
        {
            // Exact, case-sensitive match: "TrustedPeople" returns null, as do null and empty
            // input, so callers need to handle a null result.
            switch (value)
            {
                case "none":
                    return StoreId.None;
                case "my":
                    return StoreId.My;
                case "trustedPeople":
                    return StoreId.TrustedPeople;
                case "intermediate":
                    return StoreId.Intermediate;
                case "root":
                    return StoreId.Root;
                case "privateMailCertificates":
                    return StoreId.PrivateMailCertificates;
                case "quarantined":
                    return StoreId.Quarantined;
            }
            return null;
        }
    }
}
