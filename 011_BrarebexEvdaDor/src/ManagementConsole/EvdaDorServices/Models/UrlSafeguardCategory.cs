using System;
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    /// <summary>
    /// Categories of URLs recognized as harmful.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UrlSafeguardCategory
    {
        /// Enum None
        [EnumMember(Value = "None")]
        None,
        /// Enum Spam
        [EnumMember(Value = "Spam")]
        Spam,
        /// Enum PhishingOrFraud
        [EnumMember(Value = "PhishingOrFraud")]
        PhishingOrFraud,
        /// Enum Malware
        [EnumMember(Value = "Malware")]
        Malware
    }
}
