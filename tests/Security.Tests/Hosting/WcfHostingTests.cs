/*
 * Hosts the certificate manager as a WCF service over basic HTTP on a free loopback port, with the
 * service resolved from Unity. It gets an IIS web service manager bound to a throwaway
 * configuration file. A client channel then reads the server certificate, registers a client
 * certificate and sends null to get a typed fault. The constructor creates the file and the
 * container, and Dispose releases both.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Brarebex.Configuration;
using Brarebex.EvdaDor.ServiceHost.Server;
using Brarebex.EvdaDor.WebServices;
using Brarebex.ServiceModel.Server;
using Security.Tests.Cryptography;
using Unity;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.Hosting
{
    // WCF under Mono leaves ambient transactions on its threads: these run apart from the database tests.
    [Collection(SqlServerCollection.Name)]
    public class WcfHostingTests : IDisposable
    {
        /// <summary>
        /// A new file name for each test instance; it is written in the constructor and deleted in
        /// Dispose.
        /// </summary>
        private readonly string _ConfigurationFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
        private readonly MappedConfigurationManager _Configuration;
        private readonly UnityContainer _Container = new UnityContainer();

        public WcfHostingTests()
        {
            // An empty configuration element gives OpenMappedExeConfiguration a valid file, so
            // sections can be created in it later.
            File.WriteAllText(_ConfigurationFile, "<configuration />");
            _Configuration = new MappedConfigurationManager
            {
                Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = _ConfigurationFile }, ConfigurationUserLevel.None)
            };

            // As the portal joins them: the certificate manager is resolved from Unity with the IIS web service manager.
            _Container.RegisterInstance(new IisWebServiceManager(_Configuration, null));
            _Container.RegisterType<ICertificateManager, CertificateManager>();
        }

        public void Dispose()
        {
            _Container.Dispose();
            File.Delete(_ConfigurationFile);
        }

        /// <summary>
        /// Port 0 lets the system choose a free port; the listener is stopped at once so the
        /// service host can bind that port.
        /// </summary>
        private static Uri FreeLoopbackAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri($"http://127.0.0.1:{port}/EvdaDor/CertificateManager/");
        }

        private UnityServiceHost OpenCertificateManager(Uri address)
        {
            var host = new UnityServiceHost(typeof(CertificateManager), _Container, address);
            // The empty relative address puts the endpoint at the base address, which is the same
            // address the client channel uses.
            CommonBindings.ConfigureSerializationBehavior(host.AddServiceEndpoint(typeof(ICertificateManager), new BasicHttpBinding(), string.Empty));
            host.Open();
            return host;
        }

        [Fact]
        public void CertificateManagerFromUnityRegistersTheClientCertificateAndFaultsOnBadInput()
        {
            Uri address = FreeLoopbackAddress();
            // Disposing the host closes it and frees the port.
            using (OpenCertificateManager(address))
            {
                var factory = new ChannelFactory<ICertificateManager>(new BasicHttpBinding(), new EndpointAddress(address));
                ICertificateManager client = factory.CreateChannel();

                ServerCertificate serverCertificate = client.GetServerCertificate();
                Assert.Equal(Environment.MachineName, serverCertificate.HostName);
                // The configuration is empty, so the server has no certificate to return.
                Assert.Null(serverCertificate.Certificate);

                X509Certificate2 clientCertificate = TestCertificates.CreateCa();
                // A null result means the certificate was accepted.
                Assert.Null(client.EstablishMutualCertificateTrust(clientCertificate.RawData));
                // The certificate is stored in the permitted list as "Subject; Thumbprint".
                Assert.True(WebServiceConfigurationSection.OpenOrCreate(_Configuration).PermittedClientCertificates
                                                            .Contains(clientCertificate.Subject + "; " + clientCertificate.Thumbprint));

                var fault = Assert.Throws<FaultException<WebServiceInvocationFault>>(() => client.EstablishMutualCertificateTrust(null));
                // The fault detail carries the full name of the server-side exception type.
                Assert.Equal(typeof(ArgumentNullException).FullName, fault.Detail.ExceptionType);
                factory.Close();
            }
        }
    }
}
