/*
 * Lists PGP key algorithms with a JSON form given by the StringEnumConverter, which writes each
 * member as its EnumMember string, Elgamal as "elgamal".
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum PgpKeyAlgorithm
    {
        /// <summary>
        /// None is 0, so an unset algorithm reads as None.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None,
        [System.Runtime.Serialization.EnumMember(Value = "rsa")]
        Rsa,
        [System.Runtime.Serialization.EnumMember(Value = "dsa")]
        Dsa,
        [System.Runtime.Serialization.EnumMember(Value = "elgamal")]
        Elgamal
    }
}
