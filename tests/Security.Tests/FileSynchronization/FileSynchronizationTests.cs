/*
 * Tests the file synchronization storage over a newly installed portal database for each test. It
 * covers fetching files from another portal role over HTTP, removing expired files, and moving
 * legacy metadata.xml files into the database. Services wires configuration, a Unity container,
 * diagnostics, secure data, database, replication, storage and web portal configuration in a fixed
 * order. OtherRole answers the file list and downloads on a loopback HTTP listener. Background
 * work is observed by polling the database with WaitForAsync. All storage folders live under
 * TestRoot and are deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.FileSynchronization;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using Newtonsoft.Json;
using Security.Tests.SqlServer;
using Unity;
using Unity.Lifetime;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.FileSynchronization
{
    /// <summary>
    /// 016's services over a portal database in the SQL Server stand-in: fetching the files of another role,
    /// the clean-up of expired files and the migration of legacy metadata.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class FileSynchronizationTests : IDisposable
    {
        private readonly SqlServerFixture _Fixture;

        /// <summary>
        /// xUnit builds a new instance for every test, so ambient transactions are cleared before
        /// each one.
        /// </summary>
        public FileSynchronizationTests(SqlServerFixture server)
        {
            _Fixture = server;
            SqlServerFixture.ClearAmbientTransactions();
        }

        // The storage folders of the services made by the tests.
        internal static readonly string TestRoot = Path.Combine(Path.GetTempPath(), "filesync-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// TestRoot is shared by the whole class, so this removes the folders of every Services
        /// instance created so far.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(TestRoot))
                Directory.Delete(TestRoot, true);
        }

        /// <summary>The services of 016 as SynchronizationService joins them, over a new portal database (the portal's download tests use them too).</summary>
        internal sealed class Services
        {
            public readonly IConfigurationManager Configuration;
            public readonly DatabaseService Database;
            public readonly DiagnosticsService Diagnostics;
            public readonly ISecureDataService SecureData;
            public readonly ServerReplicationService Replication;
            public readonly FileSynchronizationStorageService Storage;
            public readonly WebPortalConfigurationService WebPortal;
            /// <summary>
            /// Each Services instance gets its own folder under TestRoot, so tests do not see each
            /// other's files.
            /// </summary>
            public readonly string Root = Path.Combine(TestRoot, Guid.NewGuid().ToString("N"));

            public Services(SqlServerFixture fixture, string databaseName)
            {
                // Installs a portal database under the given name, which differs per test.
                Configuration = fixture.InstallPortalDatabase(databaseName);
                var container = new UnityContainer();
                container.RegisterInstance(Configuration);
                container.RegisterInstance<IIssueService>(new IssueService(Configuration));
                // Both registrations are singletons, so anything resolved later from the container
                // gets the same diagnostics and secure data instances held here.
                container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
                container.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
                Diagnostics = (DiagnosticsService)container.Resolve<IDiagnosticsService>();
                var secureData = (SecureDataService)container.Resolve<ISecureDataService>();
                // The encryption password is set before any encrypted file id is created or read.
                secureData.ChangeEncryptionPassword("master secret");
                SecureData = secureData;
                Database = new DatabaseService(Configuration, Diagnostics);
                Replication = new ServerReplicationService(new Lazy<IDatabaseService>(() => Database), new UncheckedDatabaseMonitor(), Diagnostics, new IssueService(Configuration));
                // The storage section is pointed at Root before the storage service is built.
                StorageServiceConfigurationSection.Create(Configuration).Storage.Storage = new LocalDirectoryFileStorageConfigurationElement { RoleId = "FileSynchronization", Path = Root };
                // WebPortal is still null at this point. The Lazy reads the field only on first
                // use, after it has been assigned below.
                Storage = new FileSynchronizationStorageService(Configuration, Replication, container, Diagnostics,
                    new Lazy<IBasicWebPortalConfigurationService>(() => WebPortal), new Lazy<IDatabaseService>(() => Database));
                WebPortal = new WebPortalConfigurationService(Configuration, Storage);
            }

            public async Task StoreAsync(string id, byte[] content, byte[] key)
            {
                // Writes the whole content into the storage write stream, declaring its length up
                // front.
                using (Stream stream = await Storage.GetContentWriteStreamAsync(id, id + ".bin", key, content.Length, CancellationToken.None))
                {
                    stream.Write(content, 0, content.Length);
                }

                // The file is marked ready only after the using block has disposed the stream, so
                // the content is complete when it becomes visible.
                await Storage.MarkFileAsReadyAsync(id, true, false, content.Length, "application/octet-stream");
            }

            public async Task<T> WaitForAsync<T>(Func<LargeFileDataContext, Task<T>> read, Func<T, bool> done)
            {
                // Polls every 250 ms for up to 60 s. On timeout it returns the last value even if
                // it is not done, so the caller's assertions report the failure.
                for (DateTime end = DateTime.Now.AddSeconds(60); ; await Task.Delay(250))
                {
                    // A new data context is made on each round, so every read sees the current
                    // rows.
                    using (LargeFileDataContext context = Database.CreateDbContext<LargeFileDataContext>())
                    {
                        T value = await read(context);
                        if (done(value) || DateTime.Now > end)
                        {
                            return value;
                        }
                    }
                }
            }
        }

        /// <summary>Another portal role on 127.0.0.1: its StoredFiles list and its File/ download route.</summary>
        private sealed class OtherRole : IDisposable
        {
            private readonly HttpListener _Listener = new HttpListener();

            public OtherRole(IIntraWebRoleService intraWebRole, ISecureDataService secureData, IReadOnlyList<LargeFileInfo> files, IDictionary<string, byte[]> contents)
            {
                // Binding to port 0 lets the system pick a free port. The probe is stopped and the
                // same port is given to the HTTP listener.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Address = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
                probe.Stop();
                _Listener.Prefixes.Add(Address.AbsoluteUri);
                _Listener.Start();
                Task.Run(async () =>
                {
                    while (_Listener.IsListening)
                    {
                        HttpListenerContext context = await _Listener.GetContextAsync();
                        string path = context.Request.Url.AbsolutePath;
                        // Strips the "Bearer " prefix from the Authorization header; the result is
                        // null when the header is missing.
                        string bearer = context.Request.Headers["Authorization"]?.Substring("Bearer ".Length);
                        byte[] body = null;
                        // The file list is served only to a caller that passes
                        // AuthenticateWebRole; anyone else gets 404.
                        if (path == "/StoredFiles" && intraWebRole.AuthenticateWebRole(bearer))
                        {
                            body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(files));
                        }
                        else if (path.StartsWith("/File/"))
                        {
                            // The segment after "/File/" is URL-token decoded and read as an
                            // EncryptedFileId. Only a synchronization id maps to its folder id.
                            // Any other id looks up the empty key, which no test adds, so it gets
                            // 404.
                            var id = new EncryptedFileId(HttpServerUtility.UrlTokenDecode(path.Substring("/File/".Length)), secureData);
                            contents.TryGetValue(id.IsSynchronization ? id.FolderId : string.Empty, out body);
                        }

                        // A missing body answers 404; otherwise 200 followed by the bytes.
                        context.Response.StatusCode = body == null ? 404 : 200;
                        if (body != null)
                        {
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }

                        // Closing the response sends it and frees the connection for the next
                        // request.
                        context.Response.Close();
                    }
                });
            }

            public Uri Address { get; }

            /// <summary>
            /// Closing the listener makes IsListening false, which ends the serving loop.
            /// </summary>
            public void Dispose() => _Listener.Close();
        }

        [Fact]
        public async Task FilesOfAnotherRoleAreFetchedAndAFileItNoLongerHasIsDropped()
        {
            var services = new Services(_Fixture, "FileSyncLarge");
            var intraWebRole = new IntraWebRoleService(services.Configuration, services.Diagnostics, new Lazy<ISecureDataService>(() => services.SecureData));
            byte[] report = Encoding.UTF8.GetBytes("Quarterly report of the other role");
            // Both files are listed, but only AAAA1111 has content to download, so BBBB2222
            // answers 404.
            var files = new[]
            {
                new LargeFileInfo { Id = "AAAA1111", FileName = "report.txt", Size = report.Length, Created = DateTime.Now, Status = LargeFileStatus.Ok },
                new LargeFileInfo { Id = "BBBB2222", FileName = "gone.txt", Size = 5, Created = DateTime.Now, Status = LargeFileStatus.Ok },
            };
            using (var cancellation = new CancellationTokenSource())
            using (var otherRole = new OtherRole(intraWebRole, services.SecureData, files, new Dictionary<string, byte[]> { ["AAAA1111"] = report }))
            {
                // Registering the other role's address is what makes synchronization fetch from
                // it.
                IntraWebRoleConfigurationSection.Open(services.Configuration).Roles.Add(new IntraWebRoleConfigurationRoleConfigurationElement { Address = otherRole.Address });
                var synchronization = new FileStorageBackendSynchronizationService(new Trace("Brarebex.EvdaDor.Portal.FileSynchronization"),
                    new Lazy<IIntraWebRoleService>(() => intraWebRole), new Lazy<IBasicWebPortalConfigurationService>(() => services.WebPortal),
                    new Lazy<IStorageService>(() => services.Storage), new Lazy<ISecureDataService>(() => services.SecureData));

                // Synchronization runs in the background until the token is cancelled.
                synchronization.Start(services.Root, cancellation.Token);
                // Waits until exactly one metadata row remains and it has no remote portal URL,
                // meaning the file now lives locally.
                List<LargeFileMetadata> metadata = await services.WaitForAsync(c => c.Metadata.ToListAsync(),
                    rows => rows.Count == 1 && rows[0].RemoteWebPortalUrl == null);
                cancellation.Cancel();

                Assert.Equal("AAAA1111", Assert.Single(metadata).FolderId);
                // Downloaded content is stored under Root/id/id.
                Assert.Equal(report, File.ReadAllBytes(Path.Combine(services.Root, "AAAA1111", "AAAA1111")));
                // The file that could not be downloaded leaves no folder behind.
                Assert.False(Directory.Exists(Path.Combine(services.Root, "BBBB2222")));
            }
        }

        [Fact]
        public async Task CleanupRemovesFilesOlderThanTheDefaultLifeTimeWithTheirMetadata()
        {
            var services = new Services(_Fixture, "FileSyncCleanup");
            await services.StoreAsync("OLD00001", Encoding.UTF8.GetBytes("old"), null);
            await services.StoreAsync("NEW00001", Encoding.UTF8.GetBytes("new"), null);
            using (LargeFileDataContext context = services.Database.CreateDbContext<LargeFileDataContext>())
            {
                (await context.Metadata.FirstAsync(m => m.FolderId == "OLD00001")).Created = DateTime.Now - services.WebPortal.DefaultFileLifeTime - TimeSpan.FromHours(1);
                await context.SaveChangesAsync();
            }

            // The callback Initialize schedules on the dispatcher (first run after 30 s, then half-hourly).
            var removeExpiredFiles = (Func<Task<bool>>)Delegate.CreateDelegate(typeof(Func<Task<bool>>), services.Storage, "RemoveExpiredFilesAsync");
            Assert.True(await removeExpiredFiles());

            // Only the fresh file is still listed, and the expired file's folder is gone along
            // with its metadata.
            Assert.Equal("NEW00001", Assert.Single(await services.Storage.EnumerateFilesAsync()).Id);
            Assert.False(Directory.Exists(Path.Combine(services.Root, "OLD00001")));
            Assert.True(Directory.Exists(Path.Combine(services.Root, "NEW00001")));
        }

        [Fact]
        public async Task LegacyMetadataMovesIntoTheDatabase()
        {
            var services = new Services(_Fixture, "FileSyncMigration");
            // Builds the legacy layout: a folder named by the id, holding a content file of the
            // same name and a metadata.xml beside it.
            Directory.CreateDirectory(Path.Combine(services.Root, "LEGACY01"));
            File.WriteAllText(Path.Combine(services.Root, "LEGACY01", "LEGACY01"), "old content");
            using (FileStream stream = File.Create(Path.Combine(services.Root, "LEGACY01", "metadata.xml")))
            {
                new XmlSerializer(typeof(LargeFileInfo)).Serialize(stream, new LargeFileInfo { FileName = "old.txt", Size = 11, Created = DateTime.Now, Status = LargeFileStatus.Ok });
            }

            // The migration returns false here, and the legacy metadata is still moved, as checked
            // below.
            Assert.False(await services.Storage.MigrateLargeFileMetadataAsync());

            LargeFileInfo info = await services.Storage.GetMetaDataAsync("LEGACY01", false);
            Assert.Equal("old.txt", info.FileName);
            Assert.Equal(11, info.Size);
            // The metadata.xml file is deleted once its data is in the database.
            Assert.False(File.Exists(Path.Combine(services.Root, "LEGACY01", "metadata.xml")));
        }
    }
}
