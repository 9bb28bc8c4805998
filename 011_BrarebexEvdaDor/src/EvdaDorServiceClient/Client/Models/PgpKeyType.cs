namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Whether a PGP key has a secret key.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum PgpKeyType
    {
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None,
        [System.Runtime.Serialization.EnumMember(Value = "public")]
        Public,
        [System.Runtime.Serialization.EnumMember(Value = "private")]
        Private
    }
}
