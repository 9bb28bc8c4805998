using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for CryptographicKeyCapability.
    /// </summary>
    internal static class CryptographicKeyCapabilityEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this CryptographicKeyCapability? value)
        {
            // Null input returns null.
            return value == null ? null : ((CryptographicKeyCapability)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this CryptographicKeyCapability value)
        {
            // "none" is a real member and differs from a null result; keep both switches listing
            // the same four strings.
            switch( value )
            {
                case CryptographicKeyCapability.None:
                    return "none";
                case CryptographicKeyCapability.NotSupported:
                    return "notSupported";
                case CryptographicKeyCapability.IsSupported:
                    return "isSupported";
                case CryptographicKeyCapability.IsActive:
                    return "isActive";
            }
            // Numbers outside the four members serialize as null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static CryptographicKeyCapability? ParseCryptographicKeyCapability(this string value)
        {
            // Case-sensitive comparison on camel-case text; "IsActive" gives null.
            switch (value)
            {
                case "none":
                    return CryptographicKeyCapability.None;
                case "notSupported":
                    return CryptographicKeyCapability.NotSupported;
                case "isSupported":
                    return CryptographicKeyCapability.IsSupported;
                case "isActive":
                    return CryptographicKeyCapability.IsActive;
            }
            // Unknown or null text returns null rather than CryptographicKeyCapability.None.
            return null;
        }
    }
}
