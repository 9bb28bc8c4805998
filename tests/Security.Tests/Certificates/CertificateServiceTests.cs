using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Installer;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.Cryptography;
using Portal.Code;
using Security.Tests.Cryptography;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;
using Unity;
using Xunit;

namespace Security.Tests.Certificates
{
    /// <summary>
    /// CertificateService with its Windows stores (Mono's X509Store of the local machine) and its database stores (the
    /// portal database on the SQL Server stand-in).
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class CertificateServiceTests
    {
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private readonly SqlServerFixture _Server;

        public CertificateServiceTests(SqlServerFixture server)
        {
            _Server = server;
            SqlServerFixture.ClearAmbientTransactions();
        }

        /// <summary>No program derives from the abstract service yet (016 and 017 are not in the build); see <see cref="Start"/> for why its constructor is not run.</summary>
        private sealed class GatewayCertificateService : CertificateService
        {
            public GatewayCertificateService(IReplicationService replication, IDatabaseMonitor monitor, IUnityContainer container)
                : base(replication, monitor, TestEnvironment.ConfigurationManager, new DiagnosticsService(TestEnvironment.ConfigurationManager), container,
                       new Lazy<IOpenKeysService>(() => throw new InvalidOperationException("OpenKeys is not used here.")), new Lazy<ICertificateValidator>(() => container.Resolve<ICertificateValidator>()))
            {
            }

            protected override void DatabaseStoreInitializationCompleted()
            {
            }
        }

        /// <summary>Installs a portal database with the schema scripts and returns a database service on it.</summary>
        private IDatabaseService InstallDatabase(string databaseName) =>
            new DatabaseService(_Server.InstallPortalDatabase(databaseName), new DiagnosticsService(TestEnvironment.ConfigurationManager));

        /// <summary>
        /// Starts the service with the stores a role registers, but for the database root and intermediate stores: their
        /// constructors open the crypt32 chain engine of the certificate validator (004), which throws DllNotFoundException
        /// under Mono, and so does the service's constructor. The service is therefore made without its constructor, and
        /// its own RegisterStore puts in the other stores from the container, as the constructor does.
        /// </summary>
        private static CertificateService Start(IDatabaseService database)
        {
            var monitor = new UncheckedDatabaseMonitor();
            var issues = new IssueService(TestEnvironment.ConfigurationManager);
            var replication = new ServerReplicationService(new Lazy<IDatabaseService>(() => database), monitor, new DiagnosticsService(TestEnvironment.ConfigurationManager), issues);

            var container = new UnityContainer();
            container.RegisterInstance<IDatabaseService>(database);
            container.RegisterInstance<IReplicationService>(replication);
            container.RegisterInstance(new Lazy<IReplicationService>(() => replication));
            container.RegisterInstance<IIssueService>(issues);
            var secureData = new SecureDataService(replication, TestEnvironment.ConfigurationManager, new DiagnosticsService(TestEnvironment.ConfigurationManager));
            secureData.ChangeEncryptionPassword("service key");
            container.RegisterInstance<ISecureDataService>(secureData);
            container.RegisterInstance(new Lazy<IDatabaseMonitor>(() => monitor));

            var service = (CertificateService)FormatterServices.GetUninitializedObject(typeof(GatewayCertificateService));
            SetField(service, "_UnityContainer", container);
            SetField(service, "_DatabaseMonitor", monitor);
            SetField(service, "_CachedCertificatesWithPin", new ConcurrentDictionary<string, Lazy<X509Certificate2>>(StringComparer.OrdinalIgnoreCase));
            SetField(service, "<Stores>k__BackingField", new Dictionary<CertificateStoreId, List<ICertificateStore>>());

            MethodInfo registerStore = typeof(CertificateService).GetMethod("RegisterStore", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (CertificateStoreId storeId in new[] { CertificateStoreId.LocalMachinePersonal, CertificateStoreId.LocalMachine, CertificateStoreId.Intermediate, CertificateStoreId.Root })
            {
                registerStore.MakeGenericMethod(typeof(WindowsCertificateStore)).Invoke(service, new object[] { storeId });
            }

            foreach (CertificateStoreId storeId in new[] { CertificateStoreId.LocalMachinePersonal, CertificateStoreId.LocalMachine, CertificateStoreId.Quarantined })
            {
                registerStore.MakeGenericMethod(typeof(DatabaseCertificateStore)).Invoke(service, new object[] { storeId });
            }

            return service;
        }

        private static void SetField(CertificateService service, string name, object value)
        {
            typeof(CertificateService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, value);
        }

        [Fact]
        public void ImportedCertificateWithPrivateKeyIsFoundByMailAddressAndThumbprintAgainAfterARestart()
        {
            IDatabaseService database = InstallDatabase("Certificates");
            X509Certificate2 alice = TestCertificates.CreateMailCertificateWithPrivateKey("E=alice@example.org, CN=Alice, O=Security Tests", "alice@example.org");

            CertificateService service = Start(database);
            CertificateCollectionEventArgs added = null;
            service.CertificatesAdded += (sender, e) => added = e;
            service.ImportCertificates(new[] { alice }, KeyImportTrust.Trusted);

            Assert.Equal(alice.Thumbprint, Assert.Single(added.Certificates).Thumbprint);

            // A restarted service reads it back from the database; the private key comes through the secure data service.
            service = Start(database);
            X509Certificate2 byThumbprint = service.FindX509CertificateByThumbprint(alice.Thumbprint.ToLowerInvariant(), CertificateStoreId.LocalMachinePersonal);
            Assert.True(byThumbprint.HasPrivateKey);

            X509CertificateData byMail = Assert.IsType<X509CertificateData>(Assert.Single(service.Find(
                new X509CertificateFilter(CertificateStoreIds.AllTrusted, CertificateStoreLocations.Database) { SubjectDistinguishedName = "*alice@example.org*" })));
            Assert.Equal((alice.Thumbprint, CertificateStoreId.LocalMachinePersonal, CertificateStoreLocation.Database), (byMail.Thumbprint, byMail.StoreId, byMail.StoreLocation));
            Assert.Empty(service.Find(new X509CertificateFilter(CertificateStoreIds.AllTrusted, CertificateStoreLocations.Database) { SubjectDistinguishedName = "*bob@example.org*" }));

            var info = new X509CertificateInfo(byMail.Certificate);
            Assert.Equal("alice@example.org", Assert.Single(info.AlternativeNames).Value);
            Assert.Equal("alice@example.org", Assert.Single(info.AssociatedMailAddresses).ToString());
            Assert.Equal(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, info.KeyUsage);
            Assert.Equal("1.3.6.1.5.5.7.3.4", Assert.Single(info.EnhancedKeyUsage.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>()).Value);
            Assert.Equal("01020304", info.SerialNumber);

            // A quarantined import drops what a trusted store holds already and puts the rest into the quarantine.
            X509Certificate2 carol = TestCertificates.CreateMailCertificate("CN=Carol, O=Security Tests", null, "carol@example.org");
            service.ImportCertificates(new[] { alice, carol }, KeyImportTrust.Quarantined);
            Assert.Equal(carol.Thumbprint, service.GetQuarantinedCertificate(carol.Thumbprint)?.Thumbprint);
            Assert.Null(service.GetQuarantinedCertificate(alice.Thumbprint));
            Assert.Null(service.FindX509CertificateByThumbprint(carol.Thumbprint, CertificateStoreId.AllTrusted));

            // Approval copies her into a trusted store; taking her out of the quarantine then leaves the trusted row.
            service.ApproveCryptographicKeys(new[] { carol.Thumbprint }, KeyType.X509Certificate);
            var stores = (Dictionary<CertificateStoreId, List<ICertificateStore>>)typeof(CertificateService).GetProperty("Stores", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            stores[CertificateStoreId.Quarantined].OfType<DatabaseCertificateStore>().Single().Remove(new[] { carol.Thumbprint }, false);
            Assert.Equal(carol.Thumbprint, Start(database).FindX509CertificateByThumbprint(carol.Thumbprint, CertificateStoreId.AllTrusted)?.Thumbprint);
        }

        [Fact]
        public void WindowsStoresAnswerTheLookupChainAfterTheEmptyAuthorityStore()
        {
            IDatabaseService database = InstallDatabase("WindowsCertificates");
            X509Certificate2 ca = TestCertificates.CreateCa();
            X509Certificate2 bob = TestCertificates.CreateMailCertificate("CN=Bob, O=Security Tests", X509KeyUsageFlags.DigitalSignature, "bob@example.org");
            ChangeWindowsStore(StoreName.Root, store => store.Add(ca));
            ChangeWindowsStore(StoreName.My, store => store.Add(bob));

            try
            {
                CertificateService service = Start(database);

                // The authority (intermediate) stores have no issuer of Bob's certificate, so the chain asks the trusted (root) stores next.
                X509Certificate2 issuer = Assert.Single(new CertificateLookupChain(service).Lookup(new CertificateLookupQuery { Mode = CertificateLookupMode.ByIssuer, IssuerName = bob.IssuerName }));
                Assert.Equal(ca.Thumbprint, issuer.Thumbprint);

                Assert.NotNull(service.FindX509CertificateByThumbprint(bob.Thumbprint, CertificateStoreId.LocalMachinePersonal, null, CertificateStoreLocations.CurrentUser));
                Assert.Null(service.FindX509CertificateByThumbprint(bob.Thumbprint, CertificateStoreId.LocalMachinePersonal, null, CertificateStoreLocations.Database));

                // Removing goes through the store opened with OpenFlags.MaxAllowed, which Mono opens read-only
                // ("Store is read-only"), so it is not run here.
            }
            finally
            {
                ChangeWindowsStore(StoreName.Root, store => store.Remove(ca));
                ChangeWindowsStore(StoreName.My, store => store.Remove(bob));
            }
        }

        private static void ChangeWindowsStore(StoreName name, Action<X509Store> action)
        {
            using (var store = new X509Store(name, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                action(store);
            }
        }
    }
}
