namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// The record type of a checked DNS entry.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DnsEntryType
    {
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None,
        [System.Runtime.Serialization.EnumMember(Value = "a")]
        A,
        [System.Runtime.Serialization.EnumMember(Value = "text")]
        Text
    }
}
