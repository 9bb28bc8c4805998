/*
 * Lists the match targets; the StringEnumConverter turns each member into its lower-case
 * EnumMember string, such as Recipient into "recipient", and reads those strings back.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum MatchTarget
    {
        /// <summary>
        /// Subject is 0, the default for an unset value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "subject")]
        Subject,
        [System.Runtime.Serialization.EnumMember(Value = "sender")]
        Sender,
        [System.Runtime.Serialization.EnumMember(Value = "recipient")]
        Recipient,
        [System.Runtime.Serialization.EnumMember(Value = "body")]
        Body
    }
}
