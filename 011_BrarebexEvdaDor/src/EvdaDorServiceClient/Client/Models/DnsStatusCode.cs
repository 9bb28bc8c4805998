/*
 * Gives the outcome codes of a DNS lookup a JSON form: the StringEnumConverter on the enum writes
 * each member as its EnumMember string, so QueryTimeout travels as "queryTimeout". Renaming a
 * member keeps the wire text, while editing a Value string changes what clients exchange.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DnsStatusCode
    {
        /// <summary>
        /// Success is 0, so an unset status reads as success.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "success")]
        Success,
        [System.Runtime.Serialization.EnumMember(Value = "noSuchRecord")]
        NoSuchRecord,
        [System.Runtime.Serialization.EnumMember(Value = "queryTimeout")]
        QueryTimeout,
        [System.Runtime.Serialization.EnumMember(Value = "dnsFormatError")]
        DnsFormatError,
        [System.Runtime.Serialization.EnumMember(Value = "dnsNameDoesNotExist")]
        DnsNameDoesNotExist,
        [System.Runtime.Serialization.EnumMember(Value = "serverNotReachable")]
        ServerNotReachable,
        [System.Runtime.Serialization.EnumMember(Value = "noDnsServerFound")]
        NoDnsServerFound,
        [System.Runtime.Serialization.EnumMember(Value = "queryFailure")]
        QueryFailure
    }
}
