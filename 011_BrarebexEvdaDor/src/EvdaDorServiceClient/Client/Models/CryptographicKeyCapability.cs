/*
 * Gives key capability states a JSON form: the StringEnumConverter writes and reads each member as
 * its EnumMember string, such as IsActive as "isActive", not as a number.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum CryptographicKeyCapability
    {
        /// <summary>
        /// None is 0, the value of any unset field of this type.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None,
        [System.Runtime.Serialization.EnumMember(Value = "notSupported")]
        NotSupported,
        [System.Runtime.Serialization.EnumMember(Value = "isSupported")]
        IsSupported,
        [System.Runtime.Serialization.EnumMember(Value = "isActive")]
        IsActive
    }
}
