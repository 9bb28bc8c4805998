using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The certificate a server hosts its web services with.
    /// </summary>
    [DataContract]
    public class ServerCertificate
    {
        /// <summary>
        /// Gets or sets the certificate (DER), or null when the server has none.
        /// </summary>
        [DataMember]
        public byte[] Certificate { get; set; }

        [DataMember]
        public string HostName { get; set; }
    }
}
