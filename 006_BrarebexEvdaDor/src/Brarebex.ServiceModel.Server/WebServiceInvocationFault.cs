using System.Runtime.Serialization;

namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// The detail of a fault that a web service operation returns when it fails.
    /// </summary>
    [DataContract]
    public class WebServiceInvocationFault
    {
        /// <summary>
        /// Gets or sets the message of the exception that failed the operation.
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the full name of the type of the exception that failed the operation.
        /// </summary>
        [DataMember]
        public string ExceptionType { get; set; }
    }
}
