/*
 * Builds a Unity container the way the web application does, gives it to UnityServiceHostFactory
 * through a static call, and checks that the factory turns a bare service type name into an
 * IisHostedUnityServiceHost for that type. It then opens a real host for the replication
 * controller on a free loopback port and calls it through a WCF channel, so the controller's
 * dependencies must come from the container. An unknown type name must throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.WebServices;
using Portal.Code;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The factory a .svc file names: it is given only the service's type name (the .svc's Service attribute).
    /// </summary>
    // WCF under Mono leaves ambient transactions on its threads: these run apart from the database tests.
    [Collection(SqlServerCollection.Name)]
    public class UnityServiceHostFactoryTests
    {
        [Fact]
        public void TheFactoryHostsTheServiceTypeNamedInTheSvcFileAndAnotherRoleCallsIt()
        {
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            {
                // As MvcApplication registers them.
                var container = new UnityContainer();
                container.RegisterInstance<IConfigurationManager>(environment.ConfigurationManager);
                container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
                // The database lazy yields null, so nothing in this test sets up a SQL connection
                // for the replication service.
                container.RegisterInstance<IServerReplicationService>(new ServerReplicationService(new Lazy<IDatabaseService>(() => null), new UncheckedDatabaseMonitor(),
                    container.Resolve<IDiagnosticsService>(), new IssueService(environment.ConfigurationManager)));
                container.RegisterType<IReplicationController, ReplicationController>(new ContainerControlledLifetimeManager());
                // The resolver is set before the factory is built because CreateServiceHost
                // receives only a type name and addresses, so the container has to be in place
                // already.
                UnityServiceHostFactory.SetResolver(container);
                var factory = new UnityServiceHostFactory();
                var addresses = new[] { new Uri("http://127.0.0.1/VersionController.svc") };

                // The name is the full type name as a .svc Service attribute gives it, and the
                // factory must map it to VersionController.
                ServiceHostBase host = factory.CreateServiceHost("Brarebex.EvdaDor.WebServices.VersionController", addresses);

                Assert.IsType<IisHostedUnityServiceHost>(host);
                Assert.Equal(typeof(VersionController), host.Description.ServiceType);
                Assert.Throws<InvalidOperationException>(() => factory.CreateServiceHost("Brarebex.EvdaDor.WebServices.NoSuchController", addresses));

                // Another role calls the replication controller over the binding Mono gives a .svc service (BasicHttpBinding over http).
                var listener = new TcpListener(IPAddress.Loopback, 0);
                // Port 0 asks the operating system for any free loopback port. Reading the port
                // and then stopping the listener frees that port for the service host opened
                // below.
                listener.Start();
                var address = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/ReplicationController.svc");
                listener.Stop();
                host = factory.CreateServiceHost("Brarebex.EvdaDor.Replication.ReplicationController", new[] { address });
                host.Open();
                var client = new ChannelFactory<IReplicationController>(new BasicHttpBinding(), new EndpointAddress(address));
                try
                {
                    // An empty artefact list sent over the wire must come back as an empty result,
                    // which requires the host to have built the controller from the container.
                    Assert.Empty(client.CreateChannel().ReplicateArtefactsToServer(new List<TransportableArtefact>()));
                }
                finally
                {
                    // Abort tears down the channel and the host at once, so a failed assertion
                    // neither waits on a graceful close nor leaves the port held.
                    client.Abort();
                    host.Abort();
                }
            }
        }
    }
}
