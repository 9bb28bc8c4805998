using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for DnsEntryType.
    /// </summary>
    internal static class DnsEntryTypeEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this DnsEntryType? value)
        {
            // Null input returns null.
            return value == null ? null : ((DnsEntryType)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this DnsEntryType value)
        {
            // Text is lower case, single-letter "a" included; it must equal the strings in
            // ParseDnsEntryType.
            switch( value )
            {
                case DnsEntryType.None:
                    return "none";
                case DnsEntryType.A:
                    return "a";
                case DnsEntryType.Text:
                    return "text";
            }
            // Unlisted numeric values give null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static DnsEntryType? ParseDnsEntryType(this string value)
        {
            // Case-sensitive: "A" does not match "a" and yields null.
            switch (value)
            {
                case "none":
                    return DnsEntryType.None;
                case "a":
                    return DnsEntryType.A;
                case "text":
                    return DnsEntryType.Text;
            }
            // Unknown or null text returns null, which differs from the "none" member.
            return null;
        }
    }
}
