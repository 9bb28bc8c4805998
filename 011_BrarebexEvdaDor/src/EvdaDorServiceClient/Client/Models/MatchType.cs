/*
 * Lists the comparison kinds for matching; the converter sends each as its EnumMember string,
 * StartsWith as "startsWith", so JSON carries camel-case text rather than numbers.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum MatchType
    {
        /// <summary>
        /// ExactMatch is 0, the default of an unset value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "exactMatch")]
        ExactMatch,
        [System.Runtime.Serialization.EnumMember(Value = "startsWith")]
        StartsWith,
        [System.Runtime.Serialization.EnumMember(Value = "endsWith")]
        EndsWith,
        [System.Runtime.Serialization.EnumMember(Value = "contains")]
        Contains
    }
}
