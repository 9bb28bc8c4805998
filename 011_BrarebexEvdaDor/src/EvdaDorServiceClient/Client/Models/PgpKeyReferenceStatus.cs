/*
 * Lists states of a PGP key reference; the converter writes each as its EnumMember string,
 * NotLoaded as "notLoaded", and reading maps those strings back to members.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum PgpKeyReferenceStatus
    {
        /// <summary>
        /// None is 0, the default of an unset value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None,
        [System.Runtime.Serialization.EnumMember(Value = "present")]
        Present,
        [System.Runtime.Serialization.EnumMember(Value = "notFound")]
        NotFound,
        [System.Runtime.Serialization.EnumMember(Value = "notLoaded")]
        NotLoaded
    }
}
