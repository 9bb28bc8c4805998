/*
 * Lists store identifiers with a JSON form from the StringEnumConverter, which writes each member
 * as its EnumMember string, such as PrivateMailCertificates as "privateMailCertificates". Renaming
 * a C# member keeps that text; changing a Value string changes the wire format.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum StoreId
    {
        /// <summary>
        /// None is 0, the default of an unset value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None,
        [System.Runtime.Serialization.EnumMember(Value = "my")]
        My,
        [System.Runtime.Serialization.EnumMember(Value = "trustedPeople")]
        TrustedPeople,
        [System.Runtime.Serialization.EnumMember(Value = "intermediate")]
        Intermediate,
        [System.Runtime.Serialization.EnumMember(Value = "root")]
        Root,
        [System.Runtime.Serialization.EnumMember(Value = "privateMailCertificates")]
        PrivateMailCertificates,
        [System.Runtime.Serialization.EnumMember(Value = "quarantined")]
        Quarantined
    }
}
