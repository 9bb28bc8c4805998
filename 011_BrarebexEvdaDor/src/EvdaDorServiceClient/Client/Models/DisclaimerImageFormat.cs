/*
 * Lists disclaimer image formats; the converter sends each as its lower-case EnumMember string,
 * Jpeg as "jpeg", rather than as a number.
 */
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using System.Net.Http;
    using System.Runtime;
    using System.Runtime.Serialization;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DisclaimerImageFormat
    {
        /// <summary>
        /// Png is 0, the default for an unset value.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "png")]
        Png,
        [System.Runtime.Serialization.EnumMember(Value = "jpeg")]
        Jpeg,
        [System.Runtime.Serialization.EnumMember(Value = "gif")]
        Gif
    }
}
