/*
 * A web service that lets a peer fetch this server's certificate and register its own client
 * certificate in exchange. Both operations run through the base controller's Execute and take the
 * certificate from the injected IisWebServiceManager.
 */
using System;
using InfiniTec.Diagnostics;
using Brarebex.EvdaDor.ServiceHost.Server;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.WebServices
{
    [Brarebex.EvdaDor.ServiceHost.Server.UnityInstanceProvider]
    public class CertificateManager : WebserviceController, ICertificateManager
    {
        private static readonly Trace _Trace = new Trace("Brarebex.EvdaDor.WebServices.CertificateManager");

        private readonly IisWebServiceManager _WebServicesManager;

        public CertificateManager(IisWebServiceManager webServicesManager) : base(_Trace)
        {
            _WebServicesManager = webServicesManager ?? throw new ArgumentNullException(nameof(webServicesManager));
        }

        public ServerCertificate GetServerCertificate()
        {
            return Execute(() => new ServerCertificate
            {
                Certificate = GetServerCertificateInternal(),
                HostName = Environment.MachineName
            });
        }

        private byte[] GetServerCertificateInternal()
        {
            // Returns null when no server certificate is loaded, and the raw DER bytes otherwise.
            return _WebServicesManager.ServerCertificate?.GetRawCertData();
        }

        public byte[] EstablishMutualCertificateTrust(byte[] x509Certificate)
        {
            return Execute(() =>
            {
                if (x509Certificate == null)
                {
                    throw new ArgumentNullException(nameof(x509Certificate));
                }
                // The bytes are parsed before registering, so malformed certificate data throws
                // before anything is registered.
                var clientCertificate = new X509Certificate2(x509Certificate);
                _WebServicesManager.RegisterClientCertificate(clientCertificate);

                // The server's own certificate is returned so the caller can trust it in return.
                return GetServerCertificateInternal();
            });
        }
    }
}
