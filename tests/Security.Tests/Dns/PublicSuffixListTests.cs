/*
 * Tests the public suffix list service by feeding its download from a local file instead of the
 * network. LocalPublicSuffixListService overrides GetHttpClient so every request reaches
 * FileHandler, which answers with the file's bytes or with 404. The list is not ready right after
 * the service is built, so the first lookup goes through WaitForDomain, which retries while
 * NotInitializedException is thrown. Later lookups in the same test can then be made directly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.DnsLookup
{
    public class PublicSuffixListTests
    {
        /// <summary>
        /// Answers the list download from a file, or with 404 when there is none.
        /// </summary>
        private sealed class FileHandler : HttpMessageHandler
        {
            private readonly string _Path;

            public FileHandler(string path) => _Path = path;

            /// <summary>
            /// File.Exists is checked on every request and each answer opens a new stream on the
            /// file. A path that no longer exists at request time gives 404, not an error.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                Task.FromResult(File.Exists(_Path)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(File.OpenRead(_Path)) }
                    : new HttpResponseMessage(HttpStatusCode.NotFound));
        }

        private sealed class LocalPublicSuffixListService : PublicSuffixListService
        {
            private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);
            /// <summary>
            /// The path is static, so Create must set it before constructing. Every instance reads
            /// whatever path was set last.
            /// </summary>
            private static string _Path;

            private LocalPublicSuffixListService() : base(new DiagnosticsService(TestEnvironment.ConfigurationManager))
            {
            }

            public static LocalPublicSuffixListService Create(string path)
            {
                _Path = path;
                return new LocalPublicSuffixListService();
            }

            /// <summary>
            /// Each call builds a new HttpClient around a new FileHandler, so the answer always
            /// reflects the current file.
            /// </summary>
            protected override HttpClient GetHttpClient() => new HttpClient(new FileHandler(_Path));
        }

        private static string WaitForDomain(IPublicSuffixList list, string domain)
        {
            // Tries up to 101 times with 50 ms pauses, about 5 s in all. While i < 100, the filter
            // catches NotInitializedException and the loop sleeps. On the try where i is 100, the
            // filter is false and the exception reaches the test.
            for (var i = 0; ; i++)
            {
                try { return list.GetOrganizationalDomainOrNull(domain); }
                catch (InfiniTec.Diagnostics.NotInitializedException) when (i < 100) { Thread.Sleep(50); }
            }
        }

        [Fact]
        public void TellsTheRegistrableDomainUnderNormalWildcardAndExceptionRules()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "// test list\ncom\nco.uk\nuk\n*.ck\n!www.ck\n");
            try
            {
                var service = LocalPublicSuffixListService.Create(path);

                // The longest matching rule for mail.example.co.uk is co.uk. One more label gives
                // example.co.uk.
                Assert.Equal("example.co.uk", WaitForDomain(service, "mail.example.co.uk"));
                // *.ck makes big.ck a suffix of its own, so one label more gives shop.big.ck.
                Assert.Equal("shop.big.ck", service.GetOrganizationalDomainOrNull("a.shop.big.ck"));
                Assert.Equal("www.ck", service.GetOrganizationalDomainOrNull("a.www.ck"));
                // A name that is only a suffix has no registrable domain, so the result is null.
                Assert.Null(service.GetOrganizationalDomainOrNull("co.uk"));
                // A top-level label missing from the list still yields label plus one. With false
                // as the second argument, the same name gives null.
                Assert.Equal("example.invalidtld", service.GetOrganizationalDomainOrNull("a.example.invalidtld"));
                Assert.Null(service.GetOrganizationalDomainOrNull("a.example.invalidtld", false));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AFailedDownloadLeavesTheListNotReady()
        {
            // A fresh GUID names a file that does not exist, so every download answers 404.
            var service = LocalPublicSuffixListService.Create(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            // Gives the background load time to fail before the lookup is made.
            Thread.Sleep(500);

            Assert.Throws<InfiniTec.Diagnostics.NotInitializedException>(() => service.GetOrganizationalDomainOrNull("example.com"));
        }
    }
}
