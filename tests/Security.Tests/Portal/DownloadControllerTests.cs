/*
 * Stores a 2300-byte report encrypted in the storage service and downloads it twice through the
 * DownloadController. The first download asks for a byte range by an encrypted file id that names
 * no recipient. The second fetches the whole file through a personalized id and then checks that
 * the container file is no longer held open. The services come from
 * FileSynchronizationTests.Services on the shared SQL Server fixture. The test root is deleted
 * afterwards even if an assertion fails.
 */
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
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Portal.Controllers;
using Security.Tests.FileSynchronization;
using Security.Tests.SqlServer;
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
            // Drops any ambient transaction an earlier test left on this thread before the
            // database is touched.
            SqlServerFixture.ClearAmbientTransactions();
        }

        [Fact]
        public async Task ARangeOfAnEncryptedFileComesDecryptedAsPartialContent()
        {
            var services = new FileSynchronizationTests.Services(_Fixture, "PortalDownload");
            try
            {
                byte[] content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 100).Select(i => $"line {i:000} of the report\n")));
                // A new GUID gives a 16-byte key; the same key goes into the encrypted file id so
                // the controller can decrypt what was written with it.
                byte[] key = Guid.NewGuid().ToByteArray();
                string id = await services.Storage.CreateFileIdAsync();
                using (Stream stream = await services.Storage.GetContentWriteStreamAsync(id, "report.txt", key, content.Length, CancellationToken.None))
                {
                    stream.Write(content, 0, content.Length);
                }

                await services.Storage.MarkFileAsReadyAsync(id, false, false, content.Length, "text/plain");
                var controller = new DownloadController(new Lazy<ISecureDataService>(() => services.SecureData), new Lazy<IReplicationService>(() => services.Replication), services.Configuration,
                    new Lazy<IStorageService>(() => services.Storage), null)
                {
                    // Range 23-45 is inclusive, so it spans 23 bytes: exactly the second line,
                    // bytes 23 to 45 of the content.
                    Request = new HttpRequestMessage(HttpMethod.Get, "http://portal.example/File/x") { Headers = { Range = new RangeHeaderValue(23, 45) } },
                };

                // The route parameter is the EncryptedFileId encrypted by the secure data service
                // and then URL-token encoded; the null third argument is where the second call
                // puts a recipient address.
                HttpResponseMessage response = await controller.Get(HttpServerUtility.UrlTokenEncode(new EncryptedFileId(id, key, null, false).Encrypt(services.SecureData)));

                Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
                Assert.Equal("bytes 23-45/2300", response.Content.Headers.ContentRange.ToString());
                Assert.Equal(23, response.Content.Headers.ContentLength);
                Assert.Equal("line 001 of the report\n", await response.Content.ReadAsStringAsync());

                // A personalized link is downloaded through the stream that announces the download; once it is read and closed, the
                // container is released and can be opened exclusively.
                controller.Request = new HttpRequestMessage(HttpMethod.Get, "http://portal.example/File/x");
                response = await controller.Get(HttpServerUtility.UrlTokenEncode(new EncryptedFileId(id, key, "ann@example.com", false).Encrypt(services.SecureData)));
                Assert.Equal(content, await response.Content.ReadAsByteArrayAsync());
                // FileShare.None makes Open throw while any other handle to the container is still
                // open, so this passes only if reading and closing the response released it.
                File.Open(Path.Combine(services.Root, id, id), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
            finally
            {
                Directory.Delete(FileSynchronizationTests.TestRoot, true);
            }
        }
    }
}
