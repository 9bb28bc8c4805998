using System.Runtime.Serialization;

namespace Portal.Code
{
    /// <summary>
    /// Answer of Upload/CorrelationToken: the opening state of an upload, which the client sends
    /// back with each chunk of the file.
    /// </summary>
    [DataContract]
    public sealed class CorrelationToken
    {
        public CorrelationToken(string token)
        {
            Token = token;
        }

        [DataMember]
        public string Token { get; private set; }
    }
}
