/*
 * Translates DnsStatusCode values to and from camelCase wire strings. The nullable
 * ToSerializedValue overload unwraps its argument and defers to the non-nullable one, and
 * ParseDnsStatusCode is its exact inverse, so each of the eight named members round-trips:
 * "queryTimeout" parses to DnsStatusCode.QueryTimeout, which serializes back to "queryTimeout".
 * Both directions return null instead of throwing for anything outside the table.
 */
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for DnsStatusCode.
    /// </summary>
    internal static class DnsStatusCodeEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this DnsStatusCode? value)
        {
            // Null stays null; otherwise the cast unwraps the value so the non-nullable overload
            // is chosen instead of this method calling itself again.
            return value == null ? null : ((DnsStatusCode)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this DnsStatusCode value)
        {
            switch( value )
            {
                case DnsStatusCode.Success:
                    return "success";
                case DnsStatusCode.NoSuchRecord:
                    return "noSuchRecord";
                case DnsStatusCode.QueryTimeout:
                    return "queryTimeout";
                case DnsStatusCode.DnsFormatError:
                    return "dnsFormatError";
                case DnsStatusCode.DnsNameDoesNotExist:
                    return "dnsNameDoesNotExist";
                case DnsStatusCode.ServerNotReachable:
                    return "serverNotReachable";
                case DnsStatusCode.NoDnsServerFound:
                    return "noDnsServerFound";
                case DnsStatusCode.QueryFailure:
                    return "queryFailure";
            }
            // Reached only for a value with no case here, such as an integer cast to
            // DnsStatusCode; the caller gets null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static DnsStatusCode? ParseDnsStatusCode(this string value)
        {
            // Matching is exact and case-sensitive, so "Success" or "SUCCESS" fall through to
            // null; a null input also yields null, since it matches no case.
            switch (value)
            {
                case "success":
                    return DnsStatusCode.Success;
                case "noSuchRecord":
                    return DnsStatusCode.NoSuchRecord;
                case "queryTimeout":
                    return DnsStatusCode.QueryTimeout;
                case "dnsFormatError":
                    return DnsStatusCode.DnsFormatError;
                case "dnsNameDoesNotExist":
                    return DnsStatusCode.DnsNameDoesNotExist;
                case "serverNotReachable":
                    return DnsStatusCode.ServerNotReachable;
                case "noDnsServerFound":
                    return DnsStatusCode.NoDnsServerFound;
                case "queryFailure":
                    return DnsStatusCode.QueryFailure;
            }
            return null;
        }
    }
}
