using System.ServiceModel;

using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Exchanges the certificates two servers use to authenticate each other's web service calls.
    /// </summary>
    [ServiceContract]
    public interface ICertificateManager
    {
        /// <summary>
        /// Returns the certificate the web services of this server are hosted with, and the host name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        ServerCertificate GetServerCertificate();

        /// <summary>
        /// Registers the given client certificate (DER) as permitted caller and returns the server certificate (DER).
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        byte[] EstablishMutualCertificateTrust(byte[] x509Certificate);
    }
}
