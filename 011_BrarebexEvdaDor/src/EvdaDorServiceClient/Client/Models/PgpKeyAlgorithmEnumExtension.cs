using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    /// <summary>
    /// Extensions for PgpKeyAlgorithm.
    /// </summary>
    internal static class PgpKeyAlgorithmEnumExtension
    {
        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this PgpKeyAlgorithm? value)
        {
            // Null input returns null.
            return value == null ? null : ((PgpKeyAlgorithm)value).ToSerializedValue();
        }

        /// <summary>
        /// Converts an enum to its serialized value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static string ToSerializedValue(this PgpKeyAlgorithm value)
        {
            // Four algorithm names, all lower case; must equal the strings in
            // ParsePgpKeyAlgorithm.
            switch( value )
            {
                case PgpKeyAlgorithm.None:
                    return "none";
                case PgpKeyAlgorithm.Rsa:
                    return "rsa";
                case PgpKeyAlgorithm.Dsa:
                    return "dsa";
                case PgpKeyAlgorithm.Elgamal:
                    return "elgamal";
            }
            // A numeric value outside the four members gives null.
            return null;
        }

        /// <summary>
        /// Parses a serialized value to its enum representation.
        /// </summary>
        /// <param name="value">The value.</param>
        internal static PgpKeyAlgorithm? ParsePgpKeyAlgorithm(this string value)
        {
            // Case-sensitive: "RSA" or "ElGamal" do not match and yield null.
            switch (value)
            {
                case "none":
                    return PgpKeyAlgorithm.None;
                case "rsa":
                    return PgpKeyAlgorithm.Rsa;
                case "dsa":
                    return PgpKeyAlgorithm.Dsa;
                case "elgamal":
                    return PgpKeyAlgorithm.Elgamal;
            }
            // Unknown or null text returns null rather than PgpKeyAlgorithm.None.
            return null;
        }
    }
}
