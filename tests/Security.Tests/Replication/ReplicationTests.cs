using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.ServiceHost.Server;
using Brarebex.EvdaDor.UserManagement;
using Brarebex.Net;
using Brarebex.ServiceModel.Server;
using Security.Tests.Diagnostics;
using Unity;
using Unity.Lifetime;
using Security.Tests.SqlServer;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.Replication
{
    /// <summary>
    /// A server role (ServerReplicationService behind the ReplicationController web service) and a partner role
    /// talking to it over WCF on 127.0.0.1. The replication database (SQL Server) cannot be had here: the
    /// service gets no database, so the steps that need one fail where they reach for it.
    /// </summary>
    // WCF under Mono leaves ambient transactions on its threads: these run apart from the database tests.
    [Collection(SqlServerCollection.Name)]
    public class ReplicationTests
    {
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        internal static ServerReplicationService CreateServer() =>
            new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                         new UncheckedDatabaseMonitor(), new DiagnosticsService(TestEnvironment.ConfigurationManager), new IssueService(TestEnvironment.ConfigurationManager));

        // What a partner role sends: the artefact's JSON, written as the replication service writes it.
        internal static TransportableArtefact Transportable(ReplicationArtifact artifact) => new TransportableArtefact
        {
            Id = Guid.NewGuid(),
            Data = Encoding.UTF8.GetString(new SerializedArtefact(artifact, new[] { "gw1" }, ReplicationService.CreateSerializer()).Artefact)
        };

        private static GatewayRoleUserReplicationArtifact User(string userName) =>
            new GatewayRoleUserReplicationArtifact(userName, "Alice Example", DeMailPermissions.None, "out", "in", EmailAddress.Parse(userName + "@example.org"),
                                                   new[] { EmailAddress.Parse(userName + "@example.org"), EmailAddress.Parse("a@example.org") }, new[] { "Staff" },
                                                   new[] { new CustomField(4, "Room 12") }, true, "Alice", "Example", UpdateType.Set);

        /// <summary>
        /// Hosts the ReplicationController as the portal does (Unity instance provider), with a BasicHttpBinding on 127.0.0.1.
        /// </summary>
        internal static void WithController(ServerReplicationService server, Action<IReplicationController> use)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new Uri($"http://127.0.0.1:{port}/Replication");

            var container = new UnityContainer();
            container.RegisterInstance<IServerReplicationService>(server);
            container.RegisterInstance<IDiagnosticsService>(new DiagnosticsService(TestEnvironment.ConfigurationManager));
            container.RegisterType<IReplicationController, ReplicationController>(new ContainerControlledLifetimeManager());

            var host = new UnityServiceHost(typeof(ReplicationController), container, address);
            host.AddServiceEndpoint(typeof(IReplicationController), new BasicHttpBinding(), "");
            host.Open();
            var factory = new ChannelFactory<IReplicationController>(new BasicHttpBinding(), new EndpointAddress(address));
            try
            {
                use(factory.CreateChannel());
            }
            finally
            {
                factory.Abort();
                host.Abort();
            }
        }

        [Fact]
        public void ArtefactSentOverWcfReachesTheSubscriberOfItsType()
        {
            var server = CreateServer();
            var received = new List<GatewayRoleUserReplicationArtifact>();
            server.SubscribeTo<GatewayRoleUserReplicationArtifact>(data =>
            {
                received.AddRange(data.Artefacts.Select(a => a.Artifact));
                return data.Artefacts.Select(a => a.Id);
            });

            var user = Transportable(User("alice"));
            // No service subscribes to this type: it is acknowledged all the same, so it does not come again.
            var unsubscribed = Transportable(new CustomFieldConfigurationReplicationArtefact(new Dictionary<int, string> { { 4, "Room" } }));

            List<Guid> processed = null;
            WithController(server, client => processed = client.ReplicateArtefactsToServer(new List<TransportableArtefact> { user, unsubscribed }));

            Assert.Equal(new[] { user.Id, unsubscribed.Id }.OrderBy(g => g), processed.OrderBy(g => g));
            var artifact = Assert.Single(received);
            Assert.Equal("alice", artifact.UserName);
            Assert.Equal(new[] { "alice@example.org", "a@example.org" }, artifact.EmailAddresses.Select(a => a.Address));
            Assert.Equal("Room 12", Assert.Single(artifact.CustomFields).Value);
            Assert.Equal(UpdateType.Set, artifact.UpdateType);
        }

        [Fact]
        public void OpeningAHostGivesTheOpenersThreadItsAmbientTransactionBack()
        {
            // A binding with transaction flow gets Mono's transaction channel listener, which opens a TransactionScope it never disposes.
            object ambient = "not read";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/Replication");
            listener.Stop();
            var thread = new Thread(() =>
            {
                var host = new UnityServiceHost(typeof(ReplicationController), new UnityContainer(), address);
                host.AddServiceEndpoint(typeof(IReplicationController), new WSHttpBinding(SecurityMode.None) { TransactionFlow = true }, "");
                try
                {
                    host.Open();
                    ambient = System.Transactions.Transaction.Current;
                }
                catch (Exception ex)
                {
                    ambient = ex;
                }
                host.Abort();
            });
            thread.Start();
            thread.Join();

            Assert.Null(ambient);
        }

        [Fact]
        public void ReceivedArtefactsAreConfirmedOnlyWhenHandled()
        {
            var server = CreateServer();
            var handled = new List<string>();
            server.SubscribeTo<GatewayRoleUserReplicationArtifact>(data =>
            {
                handled.AddRange(data.Artefacts.Select(a => a.Artifact.UserName));
                if (data.Artefacts.Any(a => a.Artifact.UserName == "broken"))
                    throw new InvalidOperationException("The handler failed.");
                return data.Artefacts.Select(a => a.Id);
            });

            // The same artefact twice is handed on once, and both of its ids are confirmed.
            var first = Transportable(User("alice"));
            var second = new TransportableArtefact { Id = Guid.NewGuid(), Data = first.Data };
            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(g => g), server.ProcessArtifacts(new[] { first, second }).OrderBy(g => g));
            Assert.Equal(new[] { "alice" }, handled);

            // A failing handler confirms nothing, so the partner sends the artefact again.
            Assert.Empty(server.ProcessArtifacts(new[] { Transportable(User("broken")) }));

            // Text that is no artefact is dropped: confirmed without reaching a handler.
            var unreadable = new TransportableArtefact { Id = Guid.NewGuid(), Data = "{\"$type\":\"No.Such.Type, Nowhere\"}" };
            Assert.Equal(new[] { unreadable.Id }, server.ProcessArtifacts(new[] { unreadable }));
            Assert.Equal(new[] { "alice", "broken" }, handled);
        }

        [Fact]
        public void PartnerAnnouncementRunsWithoutTheDatabaseAndPendingArtefactsNeedIt()
        {
            var server = CreateServer();
            var announced = new TaskCompletionSource<ReplicationReason>();
            server.ReplicationPartnerAdded += (sender, e) => announced.TrySetResult(e.Reason);

            WithController(server, client =>
            {
                client.InitiateReplication(ReplicationReason.Rejoined);
                Assert.True(announced.Task.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(ReplicationReason.Rejoined, announced.Task.Result);

                // The artefacts waiting for the partner are read from the replication database; without
                // one the call fails, and the partner gets the failure as the contract's fault.
                var fault = Assert.Throws<FaultException<WebServiceInvocationFault>>(() => client.ReplicateArtefactsToClient(10));
                Assert.Equal(typeof(InvalidOperationException).FullName, fault.Detail.ExceptionType);

                // Confirming only logs a failure: the rows stay and are delivered again.
                client.CommitReplicatedArtefacts(new List<Guid> { Guid.NewGuid() });
            });
        }
    }
}
