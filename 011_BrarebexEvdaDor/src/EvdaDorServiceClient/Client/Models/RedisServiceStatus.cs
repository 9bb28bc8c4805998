/*
 * Lists the states of the Redis service, with the StringEnumConverter sending each as its
 * EnumMember string, Initializing as "initializing", instead of a number.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum RedisServiceStatus
    {
        /// <summary>
        /// Disabled is 0, so an unset status reads as Disabled.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "disabled")]
        Disabled,
        [System.Runtime.Serialization.EnumMember(Value = "initializing")]
        Initializing,
        [System.Runtime.Serialization.EnumMember(Value = "enabled")]
        Enabled,
        [System.Runtime.Serialization.EnumMember(Value = "disabling")]
        Disabling
    }
}
