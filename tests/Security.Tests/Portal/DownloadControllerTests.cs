using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Portal.FileSynchronization;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using Portal.Controllers;
using Security.Tests.SqlServer;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The download of a file the storage service holds encrypted, by its encrypted file id, as the File/{folder} route calls it.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class DownloadControllerTests
    {
        private readonly SqlServerFixture _Fixture;

        public DownloadControllerTests(SqlServerFixture server)
        {
            _Fixture = server;
            SqlServerFixture.ClearAmbientTransactions();
        }

        [Fact]
        public async Task ARangeOfAnEncryptedFileComesDecryptedAsPartialContent()
        {
            IConfigurationManager configuration = _Fixture.InstallPortalDatabase("PortalDownload");
            string root = Path.Combine(Path.GetTempPath(), "download-" + Guid.NewGuid().ToString("N"));
            var container = new UnityContainer();
            container.RegisterInstance(configuration);
            container.RegisterInstance<IIssueService>(new IssueService(configuration));
            container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            var diagnostics = container.Resolve<IDiagnosticsService>();
            var secureData = container.Resolve<ISecureDataService>();
            var database = new DatabaseService(configuration, diagnostics);
            var replication = new ServerReplicationService(new Lazy<Brarebex.EvdaDor.Data.IDatabaseService>(() => database), new UncheckedDatabaseMonitor(), diagnostics, new IssueService(configuration));
            StorageServiceConfigurationSection.Create(configuration).Storage.Storage = new LocalDirectoryFileStorageConfigurationElement { RoleId = "Download", Path = root };
            var storage = new FileSynchronizationStorageService(configuration, replication, container, diagnostics, new Lazy<IBasicWebPortalConfigurationService>(() => null),
                new Lazy<Brarebex.EvdaDor.Data.IDatabaseService>(() => database));
            try
            {
                byte[] content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 100).Select(i => $"line {i:000} of the report\n")));
                byte[] key = Guid.NewGuid().ToByteArray();
                string id = await storage.CreateFileIdAsync();
                using (Stream stream = await storage.GetContentWriteStreamAsync(id, "report.txt", key, content.Length, CancellationToken.None))
                {
                    stream.Write(content, 0, content.Length);
                }

                await storage.MarkFileAsReadyAsync(id, false, false, content.Length, "text/plain");
                var controller = new DownloadController(new Lazy<ISecureDataService>(() => secureData), new Lazy<IReplicationService>(() => replication), configuration,
                    new Lazy<IStorageService>(() => storage), null)
                {
                    Request = new HttpRequestMessage(HttpMethod.Get, "http://portal.example/File/x") { Headers = { Range = new RangeHeaderValue(23, 45) } },
                };

                HttpResponseMessage response = await controller.Get(HttpServerUtility.UrlTokenEncode(new EncryptedFileId(id, key, null, false).Encrypt(secureData)));

                Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
                Assert.Equal("bytes 23-45/2300", response.Content.Headers.ContentRange.ToString());
                Assert.Equal(23, response.Content.Headers.ContentLength);
                Assert.Equal("line 001 of the report\n", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
