/*
 * Lists where inserted content is placed; the converter writes each member as its EnumMember
 * string, BeforePreviousAnswers as "beforePreviousAnswers", not as a number.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum InsertionStrategy
    {
        /// <summary>
        /// Top is 0, the value of an unset field.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "top")]
        Top,
        [System.Runtime.Serialization.EnumMember(Value = "bottom")]
        Bottom,
        [System.Runtime.Serialization.EnumMember(Value = "beforePreviousAnswers")]
        BeforePreviousAnswers
    }
}
